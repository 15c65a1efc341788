using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Trees;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Updates a partial workspace item by item, the way the workspace explorer does: the items
    /// out of date are calculated from the local tree, the target tree (the head, or a given
    /// changeset) and the workspace's changes, narrowed to the given paths and everything below
    /// them (null paths: the whole workspace), and then downloaded and applied. Files changed on
    /// both sides are merged unless the caller asks not to; then they are left out of date.
    /// Errors go to Progress.ErrorMessages. Returns the items that stayed out of date.
    /// </summary>
    public class PartialUpdateCmdImpl : CmdImpl
    {
        public PartialUpdateCmdImpl(ICmdNotifier notifier)
            : this(notifier, new UpdateProgress())
        {
        }

        public PartialUpdateCmdImpl(ICmdNotifier notifier, UpdateProgress progress)
            : base(notifier)
        {
            mProgress = progress;
        }

        public UpdateProgress Progress { get { return mProgress; } }

        /// <summary>
        /// The directories whose new children an update brings too: the ones configured as fully
        /// checked in the workspace (none when nothing was configured).
        /// </summary>
        public static List<FullyCheckedDirectory> CalculateFullyCheckedDirsBasedOnWkMode(
            WorkspaceInfo wkInfo)
        {
            return FullyCheckedDirectoriesStorage.Load(wkInfo);
        }

        public List<OutOfDateItemsByMount> PartialUpdate(
            WorkspaceInfo wkInfo, List<string> paths, bool bMergeFileConflicts)
        {
            return Update(
                wkInfo, paths, TreeLoader.GetHeadConfigurationTree(wkInfo), bMergeFileConflicts);
        }

        public List<OutOfDateItemsByMount> PartialUpdateToChangeset(
            WorkspaceInfo wkInfo, List<string> paths, int changesetId, bool bMergeFileConflicts)
        {
            return Update(
                wkInfo, paths,
                TreeLoader.GetChangesetConfigurationTree(wkInfo, changesetId),
                bMergeFileConflicts);
        }

        /// <summary>
        /// The items of the paths (null: the whole workspace) that are out of date with the head.
        /// </summary>
        public OutOfDateItems GetOutOfDateItems(WorkspaceInfo wkInfo, List<string> paths)
        {
            SelectedItemsCache selectedItems = BuildSelectedItems(wkInfo, paths);

            return CalculateOutOfDateItems(
                wkInfo, TreeLoader.GetHeadConfigurationTree(wkInfo), selectedItems);
        }

        List<OutOfDateItemsByMount> Update(
            WorkspaceInfo wkInfo,
            List<string> paths,
            ConfigurationTreeNode targetTree,
            bool bMergeFileConflicts)
        {
            SelectedItemsCache selectedItems = BuildSelectedItems(wkInfo, paths);

            OutOfDateItems outOfDateItems = CalculateOutOfDateItems(
                wkInfo, targetTree, selectedItems);

            IUpdateDownloader downloader = BuildUpdateDownloader.ForWorkspace(
                wkInfo, CmConnection.Get().GetWorkspaceTreeHandler(), mProgress);

            OutOfDateUpdate outOfDateUpdate = new OutOfDateUpdate(
                wkInfo,
                downloader,
                new PartialUpdateTriggerRunner(),
                mProgress,
                new MergeSolvedFileConflicts(),
                null);

            if (bMergeFileConflicts)
            {
                return outOfDateUpdate.Run(
                    outOfDateItems.GetOutOfDateItemsByMountList(),
                    outOfDateItems.GetFileConflicts());
            }

            return outOfDateUpdate.RunSkippingFileConflicts(
                outOfDateItems.GetOutOfDateItemsByMountList(),
                outOfDateItems.GetFileConflicts());
        }

        OutOfDateItems CalculateOutOfDateItems(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode targetTree,
            SelectedItemsCache selectedItems)
        {
            List<FullyCheckedDirectory> fullyCheckedDirs =
                CalculateFullyCheckedDirsBasedOnWkMode(wkInfo);

            // Fully checked directories outside the selection are dropped so only the chosen
            // items are compared.
            PartialUpdateFilter.FilterFullyCheckedDirectories(fullyCheckedDirs, selectedItems);

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            OutOfDateItems result;

            // The target tree is loaded before the reader lock, which covers the internal changed
            // tree and the calculation that reads it.
            wkTreeHandler.AcquireReaderLock(wkInfo);
            try
            {
                result = OutOfDateCalculator.CalculateOutOfDateItems(
                    LocalConfigurationTreeLoader.GetLocalTree(wkInfo),
                    targetTree,
                    WorkspaceTreeLoader.UnsafeGetInternalChangedTree(wkInfo),
                    fullyCheckedDirs,
                    mProgress.ErrorMessages,
                    new OutOfDateCalculator.InvolvedChangedItems(),
                    OutOfDateCalculator.GetOptionsForWorkspace(wkInfo));
            }
            finally
            {
                wkTreeHandler.ReleaseReaderLock(wkInfo);
            }

            if (selectedItems != null)
            {
                PartialUpdateFilter.FilterSelectedOutOfDateItems(
                    wkInfo, result, selectedItems, mProgress.ErrorMessages);
            }

            return result;
        }

        static SelectedItemsCache BuildSelectedItems(WorkspaceInfo wkInfo, List<string> paths)
        {
            if (paths == null || paths.Count == 0)
                return null;

            return SelectedItemsCache.Builder.Build(wkInfo, paths);
        }

        readonly UpdateProgress mProgress;
    }
}
