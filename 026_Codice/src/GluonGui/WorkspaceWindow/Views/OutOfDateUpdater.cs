/*
 * Finds which workspace items are behind the server head tree and updates them. Execute creates a
 * fresh UpdateProgress, computes the out-of-date items and their file conflicts, and returns null
 * if the run was canceled. Otherwise it hands the items and conflicts to OutOfDateUpdate through
 * ExecuteForItems. The calculation loads the server head tree first. It then takes a reader lock
 * on the workspace tree while it reads the changed and local trees. The static entry points let
 * callers run the calculation or the update on their own, with their own trees or progress object.
 */
using System;
using System.Collections.Generic;

using Codice.Client.GameUI;
using Codice.Client.GameUI.Update;
using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.GameUI.Trees;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Triggers;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace GluonGui.WorkspaceWindow.Views
{
    public class OutOfDateUpdater
    {
        /// <summary>
        /// Null until Execute first runs. Each call to Execute replaces it, so read it during or
        /// after the run you care about.
        /// </summary>
        public UpdateProgress Progress
        {
            get { return mProgress; }
        }

        public OutOfDateUpdater(
            WorkspaceInfo wkInfo,
            IToolLauncher xMergeLauncher)
        {
            mWkInfo = wkInfo;
            mXMergeLauncher = xMergeLauncher;
        }

        public List<OutOfDateItemsByMount> Execute()
        {
            // A new object per run keeps the cancel flag and error messages of an earlier run from
            // leaking in. The calculation appends its errors to this object's ErrorMessages list.
            mProgress = new UpdateProgress();

            OutOfDateItems outOfDateItems = CalculateOutOfDateItems(
                mWkInfo, mProgress.ErrorMessages, OutOfDateCalculator.GetOptionsForWorkspace(mWkInfo));

            // Cancellation is only checked after the whole calculation. The null return tells a
            // cancel apart from a run that found nothing to update.
            if (mProgress.IsCanceled)
            {
                return null;
            }

            return ExecuteForItems(
                mWkInfo,
                outOfDateItems.GetOutOfDateItemsByMountList(),
                outOfDateItems.GetFileConflicts(),
                mProgress,
                new MergeSolvedFileConflicts(),
                mXMergeLauncher);
        }

        public static List<OutOfDateItemsByMount> ExecuteForItems(
            WorkspaceInfo wkInfo,
            List<OutOfDateItemsByMount> outOfDateItems,
            List<GluonFileConflict> fileConflicts,
            UpdateProgress updateProgress,
            MergeSolvedFileConflicts solvedFileConflicts,
            IToolLauncher xMergeLauncher)
        {
            // The downloader and the OutOfDateUpdate below both receive the same progress object,
            // so download and update steps report to one place.
            IUpdateDownloader downloader = BuildUpdateDownloader.ForWorkspace(
                wkInfo, CmConnection.Get().GetWorkspaceTreeHandler(), updateProgress);

            OutOfDateUpdate outOfDateUpdate = new OutOfDateUpdate(
                wkInfo, downloader,
                new PartialUpdateTriggerRunner(), updateProgress, solvedFileConflicts, xMergeLauncher);

            return outOfDateUpdate.Run(outOfDateItems, fileConflicts);
        }

        public static OutOfDateItems CalculateOutOfDateItems(
            WorkspaceInfo wkInfo,
            List<ErrorMessage> errorMessages,
            OutOfDateCalculator.Options options)
        {
            int startTime = Environment.TickCount;

            // The server head tree is loaded before the lock is taken, so the lock only covers
            // reads of local workspace state.
            ConfigurationTreeNode serverTree = TreeLoader.GetHeadConfigurationTree(wkInfo);

            IWorkspaceTreeHandler treeService = CmConnection.Get().GetWorkspaceTreeHandler();
            // The lock is taken outside the try. If acquiring it throws, the finally block does
            // not run and no release is attempted.
            treeService.AcquireReaderLock(wkInfo);

            try
            {
                // This read happens while the reader lock acquired above is held.
                TreeChangedNode changedTree =
                    WorkspaceTreeLoader.UnsafeGetInternalChangedTree(wkInfo);

                ConfigurationTreeNode localTree =
                    LocalConfigurationTreeLoader.GetLocalTree(wkInfo);

                OutOfDateCalculator.InvolvedChangedItems involvedChangedItems =
                    new OutOfDateCalculator.InvolvedChangedItems();

                return DoCalculateOutOfDateItems(
                    wkInfo,
                    localTree,
                    serverTree,
                    changedTree,
                    errorMessages,
                    involvedChangedItems,
                    options);
            }
            finally
            {
                treeService.ReleaseReaderLock(wkInfo);
                // startTime was taken before the server tree load and the lock wait, so the logged
                // time includes both.
                mLog.DebugFormat("OutOfDateUpdater.CalculateOutOfDateItems in {0} ms",
                    Environment.TickCount - startTime);
            }
        }

        /// <summary>
        /// For callers that already have all three trees: nothing is loaded and no lock is taken.
        /// The caller supplies the involvedChangedItems collector, and the elapsed time is logged
        /// the same way.
        /// </summary>
        public static OutOfDateItems CalculateOutOfDateItemsWithTrees(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode serverTree,
            TreeChangedNode changedTree,
            List<ErrorMessage> errorMessages,
            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems,
            OutOfDateCalculator.Options options)
        {
            int startTime = Environment.TickCount;
            OutOfDateItems items = DoCalculateOutOfDateItems(
                wkInfo,
                localTree,
                serverTree,
                changedTree,
                errorMessages,
                involvedChangedItems,
                options);
            mLog.DebugFormat("OutOfDateUpdater.CalculateOutOfDateItems in {0} ms", Environment.TickCount - startTime);
            return items;
        }

        static OutOfDateItems DoCalculateOutOfDateItems(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode serverTree,
            TreeChangedNode changedTree,
            List<ErrorMessage> errorMessages,
            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems,
            OutOfDateCalculator.Options options)
        {
            // The fully checked directories depend on the workspace mode and are passed to the
            // calculator along with the trees.
            List<FullyCheckedDirectory> fullyCheckedDirectories =
                PartialUpdateCmdImpl.CalculateFullyCheckedDirsBasedOnWkMode(wkInfo);

            return OutOfDateCalculator.CalculateOutOfDateItems(
                localTree,
                serverTree,
                changedTree,
                fullyCheckedDirectories,
                errorMessages,
                involvedChangedItems,
                options);
        }

        /// <summary>
        /// Assigned only in Execute, while the two readonly fields below are fixed by the
        /// constructor.
        /// </summary>
        UpdateProgress mProgress;
        readonly WorkspaceInfo mWkInfo;
        readonly IToolLauncher mXMergeLauncher;

        /// <summary>
        /// Static logger named "Update", shared by all instances and by the static methods for
        /// their timing messages.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
