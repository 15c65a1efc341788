/*
 * Assembles the missing-item data for a merge and serves it per mount. Build first finds the
 * mounts involved in the merge and loads their combined server tree. It then builds the moved
 * finder under a reader lock and the delete finder from the rules. MissingInfoBuilder combines
 * these into the dictionary that GetMountMissingInfo reads. The one treeHandler serves as the
 * loaded changeset finder, the workspace node finder and the mount searcher's dependencies.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.BaseCommands.Merge.Restorer.Finder;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    internal class MissingFinder : IMissingFinder
    {
        internal static MissingFinder Build(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeResult merges,
            IList<ExtendedTransformerRule> wkRules,
            ICloakedFilter wkCloakedFilter,
            IWorkspaceTreeHandler treeHandler)
        {
            TreeNode involvedTree = GetInvolvedServerTree(
                wkInfo, mount, merges, wkRules, treeHandler);

            IMovedFinder movedFinder = BuildMovedFinder(wkInfo, wkRules, treeHandler);

            ITransformerDeleteFinder deletedFinder =
                TransformerDeleteCachedFinder.Build(wkRules);

            Dictionary<MountPointId, MountMissingInfo> missingInfo =
                MissingInfoBuilder.Build(
                    wkInfo,
                    mount,
                    involvedTree,
                    wkCloakedFilter,
                    movedFinder,
                    deletedFinder);

            return new MissingFinder(missingInfo);
        }

        /// <summary>
        /// Entries exist only for the base mount and xlinked mounts reached by the walk; any other
        /// id throws.
        /// </summary>
        public MountMissingInfo GetMountMissingInfo(MountPointId mountId)
        {
            MountMissingInfo result;
            if (mMissingInfo.TryGetValue(mountId, out result))
                return result;

            throw new System.Exception(
                string.Format("The missing info for mount point {0}", mountId));
        }

        static IMovedFinder BuildMovedFinder(
            WorkspaceInfo wkInfo,
            IList<ExtendedTransformerRule> wkRules,
            IWorkspaceTreeHandler treeHandler)
        {
            // The changes tree is read and the cache built while the reader lock is held. The
            // finally block releases the lock even when Build throws.
            treeHandler.AcquireReaderLock(wkInfo);

            try
            {
                return MovedCachedFinder.Build(
                    wkInfo,
                    treeHandler.UnsafeGetInternalChangesTree(wkInfo),
                    wkRules,
                    treeHandler);
            }
            finally
            {
                treeHandler.ReleaseReaderLock(wkInfo);
            }
        }

        static TreeNode GetInvolvedServerTree(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeResult merges,
            IList<ExtendedTransformerRule> wkRules,
            IWorkspaceTreeHandler treeHandler)
        {
            IList<MountPointWithPath> involvedMounts = GetMountsInvolvedOnMerge(
                wkInfo, mount, merges, wkRules, treeHandler);

            var mountsTreeProvider = new InvolvedTreeProvider(wkInfo, treeHandler);
            return mountsTreeProvider.GetTreeForInvolvedMounts(involvedMounts);
        }

        static IList<MountPointWithPath> GetMountsInvolvedOnMerge(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeResult merges,
            IList<ExtendedTransformerRule> wkRules,
            IWorkspaceTreeHandler treeHandler)
        {
            var mountsSearcher = new InvolvedMountsSearcher(
                wkInfo, treeHandler, treeHandler);

            // The last argument is true only when the rule list is non-null and non-empty.
            return mountsSearcher.GetMountsInvolvedOnMerge(
                mount, merges, wkRules != null && wkRules.Count > 0);
        }

        MissingFinder(
            Dictionary<MountPointId, MountMissingInfo> missingInfo)
        {
            mMissingInfo = missingInfo;
        }

        /// <summary>
        /// The constructor replaces this initial empty dictionary with the built one.
        /// </summary>
        Dictionary<MountPointId, MountMissingInfo> mMissingInfo = new Dictionary<MountPointId, MountMissingInfo>();
    }
}
