/*
 * Applies a user's chosen resolution to one directory conflict of a merge. The conflict is picked
 * by a 1-based number that runs across the top-level merge and the merges of its resolved writable
 * xlinks. ResolveConflict turns the number into a zero-based index. DoResolveConflict walks each
 * level's unsolved directory conflicts and adds their count to a shared baseIndex before recursing
 * into each xlink, so the numbering carries on across levels. The found conflict takes the "src",
 * "dst" or "rename" option, joins the solved list, and may cause the merge to be recomputed with
 * FindMerge.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Common;
using Codice.Client.Commands.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class DirConflictResolver
    {
        internal static MergeResult ResolveConflict(
            WorkspaceInfo wkInfo,
            MergeCmd mergeCmd,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray solvedConflicts,
            string conflictToResolve,
            string resolutionOption,
            string resolutionInfo)
        {
            // Throws for empty, non-numeric or non-positive input.
            int indexToFind = GetConflictToResolveIndex(conflictToResolve);

            // Passed by ref through the recursion; it holds how many conflicts earlier levels and
            // xlinks have already used up.
            int baseIndex = 0;

            MergeResult result = DoResolveConflict(
                wkInfo, mergeCmd, mergeSource, mergeResult, mount, changedTree, storeMergeProgress,
                cloakedRulesLoader, solvedConflicts, indexToFind,
                resolutionOption, resolutionInfo, ref baseIndex);

            // Null here means the index was past every conflict. With no merge result or no
            // conflicts list, null is returned without an error.
            if (result == null && mergeResult != null && mergeResult.ResultConflicts != null)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", indexToFind);

            return result;
        }

        static MergeResult DoResolveConflict(
            WorkspaceInfo wkInfo,
            MergeCmd mergeCmd,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray solvedConflicts,
            int conflictIndex,
            string resolutionOption,
            string resolutionInfo,
            ref int baseIndex)
        {
            if (mergeResult == null)
                return null;

            if (mergeResult.ResultConflicts == null)
                return null;

            IList unsolvedDirectoryConflicts = mergeResult.ResultConflicts.GetUnsolvedDirectoryConflicts();

            // Example: the top level has 3 unsolved conflicts and the user asks for 5, giving
            // index 4. Since 4 - 0 is not below 3, baseIndex becomes 3, and in the next resolved
            // xlink 4 - 3 = 1 picks its second unsolved conflict.
            if (conflictIndex - baseIndex < unsolvedDirectoryConflicts.Count)
            {
                DirectoryConflict conflict = unsolvedDirectoryConflicts[conflictIndex - baseIndex]
                    as DirectoryConflict;

                DoResolveConflict(mergeSource, mergeResult, solvedConflicts, conflict, resolutionOption, resolutionInfo);

                return UpdateMergeResultIfNeeded(
                    wkInfo, mergeCmd, mergeSource, mergeResult, mount, changedTree, storeMergeProgress,
                    solvedConflicts, conflict, cloakedRulesLoader);
            }

            baseIndex += unsolvedDirectoryConflicts.Count;

            if (mergeResult.ResultConflicts.WritableXlinkConflicts.Count == 0)
                return null;

            foreach (ClientWritableXlinkConflict xlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                // Unresolved xlinks are skipped, and their conflicts are not added to baseIndex.
                if (!xlinkConflict.IsResolved())
                    continue;

                MergeResult newResult = DoResolveConflict(
                    wkInfo,
                    mergeCmd,
                    xlinkConflict.XlinkMergeSource,
                    xlinkConflict.XlinkMergeResult,
                    XlinkMountPointBuilder.BuildXlinkMountPoint(xlinkConflict, mount),
                    changedTree,
                    storeMergeProgress,
                    cloakedRulesLoader,
                    xlinkConflict.ResolvedConflicts,
                    conflictIndex,
                    resolutionOption,
                    resolutionInfo,
                    ref baseIndex);

                // A null result means the target is not within this xlink, so the search moves on
                // to the next xlink.
                if (newResult == null)
                    continue;

                // The xlink keeps its recomputed inner result, and the outer result object is
                // returned as it is.
                xlinkConflict.XlinkMergeResult = newResult;
                return mergeResult;
            }

            // The index ran past the last conflict of this level and its xlinks.
            return null;
        }

        /// <summary>
        /// Returns the same result object unless the conflict is resolved and its resolution
        /// changes the merge. Only then is the merge recomputed with the updated solved list.
        /// </summary>
        static MergeResult UpdateMergeResultIfNeeded(
            WorkspaceInfo wkInfo,
            MergeCmd mergeCmd,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            DirectoryConflict conflict,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            if (!conflict.IsResolved())
                return mergeResult;

            if (!conflict.ResolutionChangesMergeResult())
                return mergeResult;

            return mergeCmd.FindMerge(
                wkInfo,
                mergeSource,
                mount,
                changedTree,
                storeMergeProgress,
                solvedConflicts,
                cloakedRulesLoader);
        }

        static void DoResolveConflict(
            MergeSource mergeSource,
            MergeResult mergeResult,
            IList solvedConflicts,
            DirectoryConflict conflict,
            string resolutionOption,
            string resolutionInfo)
        {
            TrackMergeEvent.DirectoryConflict(mergeSource.repInfo.GetRepSpec(), conflict);
            DoResolveConflict(conflict, resolutionOption, resolutionInfo);

            // Resolving the same conflict again changes its resolution but does not add it to the
            // list twice.
            if (solvedConflicts.Contains(conflict))
                return;

            solvedConflicts.Add(conflict);
        }

        static void DoResolveConflict(DirectoryConflict conflict, string resolutionOption, string resolutionInfo)
        {
            string _resolutionOption = resolutionOption;
            if (_resolutionOption == null)
                throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

            // Matching ignores case. "src" and "dst" need a KeepSrcDstResolutionConflict, "rename"
            // needs an IRenameResolution and a non-empty new name, and any other option throws.
            switch (_resolutionOption.ToLower())
            {
                case "src":
                    KeepSrcDstResolutionConflict k1 = conflict as KeepSrcDstResolutionConflict;
                    if (k1 == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);
                    k1.KeepSource();
                    break;
                case "dst":
                    KeepSrcDstResolutionConflict k2 = conflict as KeepSrcDstResolutionConflict;
                    if (k2 == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);
                    k2.KeepDestination();
                    break;
                case "rename":
                    IRenameResolution renameResolution = conflict as IRenameResolution;
                    if (renameResolution == null)
                        throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);

                    if (resolutionInfo == null || resolutionInfo == string.Empty)
                        throw new CmClientException("WRONG_RESOLUTION_INFO", resolutionInfo, resolutionOption);

                    renameResolution.RenameDestination(resolutionInfo);
                    break;
                default:
                    throw new CmClientException("WRONG_RESOLUTION_OPTION", resolutionOption);
            }
        }

        /// <summary>
        /// Turns the user's 1-based number into an index: "1" becomes 0, while "0" or a negative
        /// number throws.
        /// </summary>
        static int GetConflictToResolveIndex(string conflictToResolve)
        {
            if (conflictToResolve == null || conflictToResolve == string.Empty)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve);

            int result = -1;

            // Any parse failure, such as text that is not a number or an overflow, is rethrown as
            // the same client error.
            try { result = int.Parse(conflictToResolve) - 1; }
            catch { throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve); }

            if (result < 0)
                throw new CmClientException("WRONG_CONFLICT_TO_RESOLVE", conflictToResolve);

            return result;
        }
    }
}
