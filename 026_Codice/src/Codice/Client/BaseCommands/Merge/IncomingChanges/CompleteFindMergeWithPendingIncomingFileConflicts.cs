/*
 * Folds file conflicts that were stored for the workspace back into a freshly found merge result.
 * Complete loads the stored conflicts per mount. When there are any, CompleteMergeResult clones
 * the result, walks its tree of writable xlink conflicts from the workspace root, and merges each
 * mount's stored conflicts into the result found for that mount, removing them from a dictionary
 * as it goes. Mounts still left get a chain of writable xlink conflicts built down to them from
 * the workspace's xlinks. Finally, missing repository info is filled on every writable xlink
 * conflict, recursively.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    public static class CompleteFindMergeWithPendingIncomingFileConflicts
    {
        /// <summary>
        /// Returns the caller's merges object itself when nothing is stored; otherwise it returns
        /// the completed clone built by CompleteMergeResult after repository info has been filled
        /// in.
        /// </summary>
        public static MergeResult Complete(
            WorkspaceInfo wkInfo,
            MergeResult merges,
            IWorkspaceTreeHandler treeHandler)
        {
            List<FileConflictsPerMount> pendingConflicts =
                StoreIncomingChanges.FileConflicts.Load(
                    wkInfo,
                    new StoreIncomingChanges.FileConflicts.RetrieveRevisionInfos(),
                    treeHandler);

            // Null and empty both mean nothing was stored, so the caller's result comes back as
            // is, with its status untouched.
            if (pendingConflicts == null || pendingConflicts.Count == 0)
                return merges;

            WorkspaceXlinkList wkXlinksList = treeHandler.GetWorkspaceXlinks(wkInfo);

            MergeResult result = CompleteMergeResult(
                merges, pendingConflicts, wkXlinksList);

            // This runs after completion because the conflicts created for unmatched mounts get a
            // MergeSource without repository info. The resolver fills it from each xlink's
            // repository spec.
            ResolveRepositoryInfoForNewConflicts(
                result, RepositorySpecResolverProvider.Get());

            return result;
        }

        public static MergeResult CompleteMergeResult(
            MergeResult mergeResult,
            List<FileConflictsPerMount> pendingConflicts,
            WorkspaceXlinkList wkXlinksList)
        {
            // The work is done on a clone whose nested xlink results are cloned recursively, so
            // the conflicts added below land in new MergeResult objects.
            MergeResult result = CloneMergeResult(mergeResult);

            // The status is forced to AncestorCalculated whatever it was on input, the same status
            // given to the nested results built by ResolveEmptyXlinkConflict and
            // ResolveXlinkConflictInfo.
            result.ResultStatus = MergeResultStatus.AncestorCalculated;

            if (result.ResultConflicts == null)
                result.ResultConflicts = new MergeTreeResult();

            //more than one conflict can exist for each mount. What we need to precalculate the 
            //xlinks results and the writable xlink conflicts is to sort them and organize by 
            //mount
            Dictionary<MountPointId, FileConflictsPerMount> allConflicts
                = new Dictionary<MountPointId, FileConflictsPerMount>();

            // Dictionary.Add throws ArgumentException if two stored entries share a mount id, so
            // the stored list must hold one entry per mount.
            foreach (var conflicts in pendingConflicts)
                allConflicts.Add(conflicts.MountId, conflicts);

            //Collect the hierarchies from the xlink results and assign it to the conflict
            WalkMountPoints(
                MountPointId.WORKSPACE_ROOT,
                result,
                allConflicts);

            // The walk removed every entry whose mount has a result in the tree; an empty
            // dictionary means no new xlink conflicts are needed.
            if (allConflicts.Count == 0)
                return result;

            //When there are still some file conflicts pending we do two things:
            //1. Empty mountsResult: Plug into the first empty merge result (NO XLINK)
            //                       the pending file conflict. In practice we need to resolve
            //                       preemptively the merge result returned by the xlink
            //2. Create a new empty ClientWritableXlinkConflict for mounts with result = null
            //   Example: Conflict --> MountId = 4ed.../2/4             
            //            The result above contains the mounts 4ed.../2/4, 4ed.../2/4/1, 
            //            4ed.../2/4/2 and 4ed.../2/4/3 but some of the GetMergeGroup, like 4ed.../2/4/2, 
            //            returns the result=null. Since those results were not found we cannot 
            //            find the MergeResult to insert the conflicts. The empty ClientWritableXlinkConflict 
            //            are created with a conflict resolved for this case

            foreach (FileConflictsPerMount conflictPerMount in allConflicts.Values)
            {
                // Entries are handled in dictionary order. If a deeper mount is plugged before its
                // parent, the parent's later ResolveXlinkConflictInfo carries the nested writable
                // xlink conflicts over, so the deeper one is kept.
                PlugFileConflictsInEmptyMergeResult(
                    result,
                    conflictPerMount,
                    wkXlinksList);
            }
            return result;
        }

        /// <summary>
        /// Walks depth first. A conflict's repository info is looked up from its Dst xlink's
        /// repository spec only when it is unset, and then the same is done inside its nested
        /// result. A null result or null ResultConflicts ends that branch.
        /// </summary>
        internal static void ResolveRepositoryInfoForNewConflicts(
            MergeResult mergeResult, IRepositorySpecResolver resolver)
        {
            if (mergeResult == null || mergeResult.ResultConflicts == null)
                return;

            foreach (ClientWritableXlinkConflict conflict
                in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                if (conflict.XlinkMergeSource.repInfo == null)
                {
                    conflict.XlinkMergeSource.repInfo =
                        resolver.GetRepInfo(conflict.Dst.Xlink.RepSpec);
                }

                ResolveRepositoryInfoForNewConflicts(
                    conflict.XlinkMergeResult, resolver);
            }
        }

        /// <summary>
        /// Each child's mount id is built with MountPointId.BuildForXlink from the xlink GUID and
        /// the parent id. A stored entry is consumed only when its key equals one of the ids
        /// reached this way.
        /// </summary>
        static void WalkMountPoints(
            MountPointId mountId,
            MergeResult mergeResult,
            Dictionary<MountPointId, FileConflictsPerMount> allConflicts)
        {
            // A missing nested result has nothing to walk; its mount's stored conflicts stay in
            // the dictionary and are plugged in afterwards.
            if (mergeResult == null)
                return;

            FileConflictsPerMount fileConflictsPerMount;
            if (allConflicts.TryGetValue(mountId, out fileConflictsPerMount))
            {
                // Removing the entry marks the mount as handled, so it is not plugged again by the
                // later loop.
                allConflicts.Remove(mountId);

                if (mergeResult.ResultConflicts == null)
                    mergeResult.ResultConflicts = new MergeTreeResult();

                // The stored conflicts are handed, together with the result's own file conflict
                // list, to CombinePendingFileConflicts.
                CombinePendingFileConflicts.CombineFileConflict(
                    fileConflictsPerMount.FileConflicts,
                    mergeResult.ResultConflicts.FileConflicts);
            }

            // A nested result's ResultConflicts may be missing; there is nothing to walk then.
            if (mergeResult.ResultConflicts == null)
                return;

            foreach (ClientWritableXlinkConflict xlinkConflict
                in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                WalkMountPoints(
                    MountPointId.BuildForXlink(
                        GetXlinkIdFromConflict(xlinkConflict),
                        mountId),
                    xlinkConflict.XlinkMergeResult,
                    allConflicts);
            }
        }

        /// <summary>
        /// Goes from the root result down the mount's ancestry, reusing the writable xlink conflict
        /// found at each level or creating a resolved empty one, and then gives the last conflict
        /// the stored data. Example: for a mount two xlinks below the root, the list is root,
        /// child, grandchild; the loop visits child, then grandchild.
        /// </summary>
        static void PlugFileConflictsInEmptyMergeResult(
            MergeResult mergeResult,
            FileConflictsPerMount fileConflictsPerMount,
            WorkspaceXlinkList wkXLinks)
        {
            var mountsGuidIds = GetListOfMountsGuidIds(fileConflictsPerMount.MountId);

            ClientWritableXlinkConflict finalConflict = null;
            // Index 0 is the topmost mount, whose result is the one passed in, so the loop starts
            // at 1.
            for (int i = 1; i < mountsGuidIds.Count; i++)
            {
                finalConflict = FindExistingConflict(
                          mountsGuidIds[i],
                          mergeResult.ResultConflicts.WritableXlinkConflicts);

                if (finalConflict == null)
                {
                    finalConflict = CreateWritableXlinkConflict(mountsGuidIds[i], wkXLinks);
                    mergeResult.ResultConflicts.WritableXlinkConflicts.Add(finalConflict);
                }

                // Descends, so the next level is looked up among the conflicts of this xlink's
                // merge result.
                mergeResult = finalConflict.XlinkMergeResult;
            }

            // Only a root-level mount leaves this null, and the walk has already consumed root
            // entries because the cloned top result is not null.
            if (finalConflict == null)
                return;

            ResolveXlinkConflictInfo(finalConflict, fileConflictsPerMount);
        }

        /// <summary>
        /// Throws a plain Exception when the workspace has no xlink for the mount, since no diff
        /// could be built. Src and Dst get separate clones of the same client xlink, both marked as
        /// added.
        /// </summary>
        static ClientWritableXlinkConflict CreateWritableXlinkConflict(
            MountPointId mountId, WorkspaceXlinkList wkXlinksList)
        {
            WorkspaceXlink wkXlink = wkXlinksList.GetById(mountId);

            if (wkXlink == null)
            {
                throw new Exception(string.Format(
                    "The mount {0} was not found, the conflicts cannot be combined",
                    mountId.ToString()));
            }
            ClientWritableXlinkConflict conflict = new ClientWritableXlinkConflict(
                BuildDiff(wkXlink.CloneClientXlink(), wkXlink.RelativePath, wkXlink.ParentItemId),
                BuildDiff(wkXlink.CloneClientXlink(), wkXlink.RelativePath, wkXlink.ParentItemId));

            // Resolving it at once gives it an empty AncestorCalculated result with a conflict
            // tree, so the caller can descend into XlinkMergeResult and add conflicts there.
            ResolveEmptyXlinkConflict(conflict);
            return conflict;
        }

        static ClientWritableXlinkConflict FindExistingConflict(
            MountPointId mountId,
            MergeConflictArray writableXlinkConflicts)
        {
            foreach (ClientWritableXlinkConflict conflict in writableXlinkConflicts)
            {
                // Compares the mount's Id with the GUID chosen by GetXlinkIdFromConflict. The
                // first match wins, and null means there was none.
                if (mountId.Id == GetXlinkIdFromConflict(conflict))
                    return conflict;
            }

            return null;
        }

        static void ResolveEmptyXlinkConflict(ClientWritableXlinkConflict conflict)
        {
            MergeResult mergeResult = new MergeResult();

            mergeResult.ResultStatus = MergeResultStatus.AncestorCalculated;
            mergeResult.ResultConflicts = new MergeTreeResult();

            conflict.Resolve(new MergeSource(), mergeResult);
        }

        /// <summary>
        /// Gives the conflict a new result built from the stored ancestor ids and file conflicts,
        /// keeps the writable xlink conflicts already nested under it, and resolves it with the
        /// stored source and destination changesets. The source's repository info is left unset
        /// here, for ResolveRepositoryInfoForNewConflicts.
        /// </summary>
        static void ResolveXlinkConflictInfo(
            ClientWritableXlinkConflict conflict,
            FileConflictsPerMount fileConflictsPerMount)
        {
            MergeResult mergeResult = new MergeResult();

            mergeResult.ResultStatus = MergeResultStatus.AncestorCalculated;
            mergeResult.AncestorCsetIds = fileConflictsPerMount.AncestorCsetIds;
            mergeResult.ResultConflicts = new MergeTreeResult();
            mergeResult.ResultConflicts.FileConflicts.AddRange(
                fileConflictsPerMount.FileConflicts);

            // Without this copy, xlink conflicts plugged earlier below this mount would be lost
            // when Resolve installs the new result.
            if (conflict.XlinkMergeResult != null &&
                conflict.XlinkMergeResult.ResultConflicts != null)
            {
                mergeResult.ResultConflicts.WritableXlinkConflicts.AddRange(
                    conflict.XlinkMergeResult.ResultConflicts.WritableXlinkConflicts);
            }

            MergeSource mergeSource = new MergeSource();

            mergeSource.srcCsetId = fileConflictsPerMount.SourceCsetId;
            mergeSource.dstCsetId = fileConflictsPerMount.DestinationCsetId;

            conflict.Resolve(mergeSource, mergeResult);
        }

        static DiffXlinkChanged BuildDiff(
            ClientXlink xlink,
            string cmPath,
            long parentItemId)
        {
            return new DiffXlinkChanged(
                xlink,
                -1,
                cmPath,
                parentItemId,
                Difference.DiffNodeStatus.Added);
        }

        /// <summary>
        /// Builds the chain from the topmost mount to the given one by inserting each parent at the
        /// front until Parent is null. The list always has at least one item, and the given mount
        /// is last.
        /// </summary>
        static List<MountPointId> GetListOfMountsGuidIds(
            MountPointId mountId)
        {
            List<MountPointId> mountHierarchy = new List<MountPointId>();

            do
            {
                mountHierarchy.Insert(0, mountId);
                mountId = mountId.Parent;
            }
            while (mountId != null);

            return mountHierarchy;
        }

        /// <summary>
        /// Copy merges identify the xlink by its source side; other merges identify it by its
        /// destination side.
        /// </summary>
        static Guid GetXlinkIdFromConflict(WritableXlinkConflict wXlinkConflict)
        {
            DiffXlinkChanged changedXlink = wXlinkConflict.IsCopyMerge ?
                wXlinkConflict.Src : wXlinkConflict.Dst;

            return changedXlink.Xlink.GUID;
        }

        /// <summary>
        /// Returns null for null. Ancestor ids and virtual ancestors are assigned, not cloned. The
        /// conflict tree is cloned, and then each writable xlink conflict in the clone gets
        /// recursively cloned nested and subset results.
        /// </summary>
        static MergeResult CloneMergeResult(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return null;

            MergeResult clonedResult = new MergeResult();

            clonedResult.AncestorCsetIds = mergeResult.AncestorCsetIds;
            clonedResult.ResultStatus = mergeResult.ResultStatus;
            clonedResult.VirtualAncestors = mergeResult.VirtualAncestors;

            if (mergeResult.ResultConflicts == null)
                return clonedResult;

            clonedResult.ResultConflicts =
                (MergeTreeResult)mergeResult.ResultConflicts.Clone();

            foreach (ClientWritableXlinkConflict conflict
                in clonedResult.ResultConflicts.WritableXlinkConflicts)
            {
                conflict.XlinkMergeResult =
                    CloneMergeResult(conflict.XlinkMergeResult);
                conflict.XlinkMergeSubSetResult =
                    CloneMergeResult(conflict.XlinkMergeSubSetResult);
            }
            return clonedResult;
        }
    }
}
