/*
 * Lists the mount points that a merge touches, in a fixed order. The ancestor mounts from root to
 * bottom come first when requested, then the given mount, then the mounts of the writable xlinks
 * the merge will edit, depth-first. Each xlink mount is resolved to a workspace path, with the cm
 * path under its parent as a fallback, and its repository is validated.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    public class InvolvedMountsSearcher
    {
        WorkspaceInfo mWkInfo;
        IWorkspaceMountFinder mWkMountFinder;
        IWorkspaceItemFinder mWkItemFinder;

        public InvolvedMountsSearcher(
            WorkspaceInfo wkInfo,
            IWorkspaceMountFinder wkMountFinder,
            IWorkspaceItemFinder wkItemFinder)
        {
            mWkInfo = wkInfo;
            mWkMountFinder = wkMountFinder;
            mWkItemFinder = wkItemFinder;
        }

        public IList<MountPointWithPath> GetMountsInvolvedOnMerge(
            MountPointWithPath mount,
            MergeResult merges,
            bool bIncludeParents)
        {
            List<MountPointWithPath> mounts = new List<MountPointWithPath>();

            // The workspace root has no parents, so parents are only looked up for other mounts.
            if (bIncludeParents &&
                !mount.IsWorkspaceRoot) AddParentsMounts(mount, mounts);

            mounts.Add(mount);

            AddMergesMounts(mount, merges, mounts);

            return mounts;
        }

        void AddParentsMounts(
            MountPointWithPath mount, List<MountPointWithPath> involvedMounts)
        {
            IList<MountPointWithPath> mountParents = mWkMountFinder
                .GetMountPointsParentsOfFromRootToBottom(mWkInfo, mount.MountPath);

            involvedMounts.AddRange(mountParents);
        }

        void AddMergesMounts(
            MountPointWithPath mount,
            MergeResult merges,
            IList<MountPointWithPath> involvedMounts)
        {
            // A null result, or one without conflicts, adds no xlink mounts. This also ends the
            // recursion.
            if (merges == null ||
                merges.ResultConflicts == null)
                return;

            // Avoids building a path resolver when there are no xlink conflicts.
            if (merges.ResultConflicts.WritableXlinkConflicts.Count == 0)
                return;

            MergePathResolver resolver = MergePathResolverBuilder.BuildPathResolver(
                mWkInfo, mount, mWkItemFinder);

            foreach (ClientWritableXlinkConflict child in merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!child.IsResolved())
                    continue; //it will be deleted

                // Xlinks newly added on the source side in a copy merge have no existing mount to
                // touch.
                if (child.IsCopyMerge && child.Src.Status == Difference.DiffNodeStatus.Added)
                    continue; //it will be copied

                MountPointWithPath mountWithPath = BuildMountPoint(child, mount, resolver);
                involvedMounts.Add(mountWithPath);

                // When a subset result exists it decides which nested mounts are searched, and the
                // full result is used only otherwise.
                MergeResult mergeResult = child.XlinkMergeSubSetResult == null ?
                    child.XlinkMergeResult : child.XlinkMergeSubSetResult;

                AddMergesMounts(mountWithPath, mergeResult, involvedMounts);
            }
        }

        MountPointWithPath BuildMountPoint(
            ClientWritableXlinkConflict conflict, MountPointWithPath mount,
            MergePathResolver pathResolver)
        {
            // A copy merge uses the source xlink, and any other merge the destination xlink.
            DiffXlinkChanged diff = conflict.IsCopyMerge ? conflict.Src : conflict.Dst;

            string diffPath = pathResolver.GetDifferencePath(diff);
            // When the resolver finds no path, the difference path is taken relative to the parent
            // mount.
            if (string.IsNullOrEmpty(diffPath))
                diffPath = mount.GetFullCmPath(diff.Path);

            return new MountPointWithPath(
                MountPointId.BuildForXlink(diff.Xlink.GUID, mount.Id),
                XlinkResolver.Get().GetValidRepositorySpec(
                    diff.Xlink, mount.RepSpec), diffPath);
        }
    }
}
