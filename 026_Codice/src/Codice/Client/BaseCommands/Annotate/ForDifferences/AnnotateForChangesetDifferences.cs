/*
 * Labels each line of a file's annotation as changed inside one changeset, changed outside it, or
 * changed while resolving a merge. The server is asked for an annotate graph limited to that
 * changeset. If it reports that call as not supported, the full graph is fetched and cut on the
 * client: it keeps only the root when the root revision is not from the changeset, and otherwise
 * keeps the root and its direct ancestors. The graph is then sorted, walked into per-line
 * annotations, and each line is classified by its revision's changeset.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Annotate.ForDifferences
{
    public static class AnnotateForChangesetDifferences
    {
        public static List<DiffAnnotation> CalculateChangesetDifferencesAnnotations(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            long csetId,
            ComparisonMethodTypes comparisonMethod,
            System.Text.Encoding encodingMethod)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            AnnotateNode graph = GetAnnotateGraph(revInfo, csetId, itemHandler);

            IList revInfoNodes = AnnotateGraph.GetSortedNodes(graph);

            IList linesInfo = AnnotateFileWalker.GetAnnotations(
                itemHandler, revInfoNodes, extension, null, repSpec,
                comparisonMethod, encodingMethod);

            return GetChangesetDifferencesAnnotations(linesInfo, csetId);
        }

        /// <summary>
        /// The brId parameter receives the changeset id passed in by
        /// CalculateChangesetDifferencesAnnotations and is forwarded unchanged.
        /// </summary>
        static List<DiffAnnotation> GetChangesetDifferencesAnnotations(
            IList linesInfo, long brId)
        {
            List<DiffAnnotation> lineAnnotations = new List<DiffAnnotation>(linesInfo.Count);

            foreach(AnnotateInfo lineInfo in linesInfo)
                lineAnnotations.Add(GetChangesetDiffAnnotation(lineInfo, brId));

            return lineAnnotations;
        }

        static DiffAnnotation GetChangesetDiffAnnotation(
            AnnotateInfo line, long csetId)
        {
            if (line.Rev == null)
                return DiffAnnotation.ChangedOutsideDiff;

            // For example, with csetId 40, a line whose revision belongs to changeset 38 is
            // ChangedOutsideDiff.
            if (line.Rev.Changeset != csetId)
                return DiffAnnotation.ChangedOutsideDiff;

            // Like the branch version, a line counts as merge resolution only when its revision is
            // in the compared changeset.
            if (line.IsMergeDstRev)
                return DiffAnnotation.ChangedDuringMergeResolution;

            return DiffAnnotation.ChangedInsideDiff;
        }

        static AnnotateNode GetAnnotateGraph(
            RevisionInfo revInfo, long csetId, IItemHandler itemHandler)
        {
            try
            {
                // Errors other than not-supported are rethrown, so the client-side cut applies
                // only to servers lacking this call.
                return itemHandler.GetAnnotateGraphForChangesetDifferences(
                    revInfo.RepId, csetId, revInfo.ItemId, revInfo.Id);
            }
            catch (Exception ex)
            {
                if(NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    // Needed for the -fromChangeset command line annotate
                    // if connecting to old servers.
                    return GetAnnotateGraphForChangesetDifferencesForOldServers(
                        revInfo, csetId, itemHandler);
                }

                throw;
            }
        }

        static AnnotateNode GetAnnotateGraphForChangesetDifferencesForOldServers(
            RevisionInfo revInfo, long csetId, IItemHandler itemHandler)
        {
            AnnotateNode graph = itemHandler.GetAnnotate(revInfo);

            if (graph == null)
                return graph;

            if (graph.Ancestors == null || graph.Ancestors.Count == 0)
                return graph;

            // When the root revision is not from the changeset, every ancestor is dropped and the
            // graph shrinks to the root alone.
            if (graph.RevInfo.Changeset != csetId)
            {
                graph.Ancestors.Clear();
                return graph;
            }

            // Only the second level is cleared, so the graph keeps the root and its direct
            // ancestors, and nothing deeper.
            foreach(AnnotateNode node in graph.Ancestors)
                if (node.Ancestors != null)
                    node.Ancestors.Clear();

            return graph;
        }
    }
}
