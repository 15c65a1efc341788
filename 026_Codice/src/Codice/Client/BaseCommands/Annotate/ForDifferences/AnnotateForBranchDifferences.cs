/*
 * Labels each line of a file's annotation as changed inside a branch, changed outside it, or
 * changed while resolving a merge. The server is first asked for an annotate graph limited to that
 * branch. If the server reports that call as not supported, the full annotate graph is fetched and
 * pruned on the client, breadth first, cutting ancestors older than one day before the branch's
 * parent changeset. The graph's nodes are then sorted, walked into per-line annotations with no
 * local file node, and each line is classified by its revision's branch id.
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
    public static class AnnotateForBranchDifferences
    {
        public static List<DiffAnnotation> CalculateBranchDifferencesAnnotations(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            long brId,
            ComparisonMethodTypes comparisonMethod,
            System.Text.Encoding encodingMethod)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            AnnotateNode graph = GetAnnotateGraph(revInfo, brId, itemHandler);

            IList revInfoNodes = AnnotateGraph.GetSortedNodes(graph);

            // A null local path is passed, so the walk covers only server revisions and adds no
            // node for a workspace file.
            IList linesInfo = AnnotateFileWalker.GetAnnotations(
                itemHandler, revInfoNodes, extension, null, repSpec,
                comparisonMethod, encodingMethod);

            return GetBranchDifferencesAnnotations(linesInfo, brId);
        }

        static List<DiffAnnotation> GetBranchDifferencesAnnotations(
            IList linesInfo, long brId)
        {
            // The result holds exactly one annotation per line, in the same order as linesInfo.
            List<DiffAnnotation> lineAnnotations = new List<DiffAnnotation>(linesInfo.Count);

            foreach(AnnotateInfo lineInfo in linesInfo)
                lineAnnotations.Add(GetBranchDiffAnnotation(lineInfo, brId));

            return lineAnnotations;
        }

        static DiffAnnotation GetBranchDiffAnnotation(
            AnnotateInfo line, long brId)
        {
            // A line with no revision cannot belong to the branch, so it counts as outside the
            // diff.
            if (line.Rev == null)
                return DiffAnnotation.ChangedOutsideDiff;

            // For example, with brId 12, a line last changed in a revision on branch 7 is
            // ChangedOutsideDiff.
            if (line.Rev.BranchId != brId)
                return DiffAnnotation.ChangedOutsideDiff;

            // The merge check runs only after the branch check, so a merge-destination line counts
            // as merge resolution only when its revision is on the branch itself.
            if (line.IsMergeDstRev)
                return DiffAnnotation.ChangedDuringMergeResolution;

            return DiffAnnotation.ChangedInsideDiff;
        }

        /// <summary>
        /// Any error other than not-supported is rethrown, so the old-server fallback is used only
        /// when the server lacks the branch-limited call.
        /// </summary>
        static AnnotateNode GetAnnotateGraph(
            RevisionInfo revInfo, long brId, IItemHandler itemHandler)
        {
            try
            {
                return itemHandler.GetAnnotateGraphForBranchDifferences(
                    revInfo.RepId, brId, revInfo.ItemId, revInfo.Id);
            }
            catch (Exception ex)
            {
                if(NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    // Needed for the -fromChangeset command line annotate
                    // if connecting to old servers.
                    return GetAnnotateGraphForBranchDifferencesForOldServers(
                        revInfo, brId, itemHandler);
                }

                throw;
            }
        }

        static AnnotateNode GetAnnotateGraphForBranchDifferencesForOldServers(
            RevisionInfo revInfo, long brId, IItemHandler itemHandler)
        {
            // Starts from the unrestricted annotate graph, which this method prunes in place
            // before returning it.
            AnnotateNode graph = itemHandler.GetAnnotate(revInfo);

            if (graph == null)
                return graph;

            if (graph.Ancestors == null || graph.Ancestors.Count == 0)
                return graph;

            ChangesetInfo parentChangeset =
                itemHandler.GetParentChangesetForBranch(revInfo.RepId, brId);

            // shave one day to be safe with time comparing and TimeZone
            DateTime branchCreationDate = parentChangeset == null ?
                DateTime.MinValue :
                parentChangeset.UtcTimeStamp.AddDays(-1);

            // Visited revision ids stop a revision reached through several merge paths from being
            // processed more than once.
            Dictionary<long, object> visitedRevs = new Dictionary<long, object>();

            Queue<AnnotateNode> nodesToCheck = new Queue<AnnotateNode>();

            nodesToCheck.Enqueue(graph);

            while (nodesToCheck.Count > 0)
            {
                AnnotateNode node = nodesToCheck.Dequeue();
                if (visitedRevs.ContainsKey(node.RevInfo.Id))
                    continue;

                visitedRevs.Add(node.RevInfo.Id, null);

                // The root is always expanded whatever its timestamp; any other node is expanded
                // only if it is newer than the cutoff.
                bool hasToCheckForRevision = (node == graph) ||
                    (node.RevInfo.UtcTimeStamp > branchCreationDate);

                if (node.Ancestors == null || node.Ancestors.Count == 0)
                    continue;

                // Clearing Ancestors changes the shared graph, so GetSortedNodes later sees none
                // of the revisions behind this node.
                if (!hasToCheckForRevision)
                {
                    // I stop here because parents will always occur before in time +
                    // once changed it will always be changed. So children will have
                    // the same time. Then it is no need to check further down in graph.
                    node.Ancestors.Clear();
                    continue;
                }

                // Ancestors are queued, which makes the walk breadth first from the root.
                foreach(AnnotateNode nodeAncestor in node.Ancestors)
                    nodesToCheck.Enqueue(nodeAncestor);
            }

            return graph;
        }
    }
}
