/*
 * Sets a workspace's selector and, through SetSelectorAndUpdate, updates the workspace to match
 * it. DoSetSelector first checks pending changes: restrictions on controlled changes, then the
 * PendingChangesBeforeSwitch decision. It then runs the before triggers, sets the selector under a
 * SetSelector workspace lock, and runs the after triggers. SetSelectorAndUpdate holds an Update
 * lock around all of this. Dynamic workspaces then wait on a progress file instead of running the
 * update, while all others go through UpdateLauncher. A null selector from DoSetSelector means the
 * pending-changes check refused the switch.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    internal class SetSelectorCmdImpl : CmdImpl
    {
        internal SetSelectorCmdImpl(ICmdNotifier notifier, IProgressNotifier progress)
            : base(notifier)
        {
            mProgressNotifier = progress;
            mSelHandler = CmConnection.Get().GetSelectorHandler();
            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
        }

        internal WorkspaceSelector SetSelector(
            WorkspaceInfo wkInfo, 
            string selector, 
            SetSelectorFlags flags)
        {
            // No PendingChangesBeforeSwitch is passed here, so unless SkipCheckChanges is set,
            // only the controlled-changes restrictions apply.
            return DoSetSelector(wkInfo,
                IsDynamicWorkspace.Check(wkInfo),
                selector, IsFlagSet(flags, SetSelectorFlags.SkipCheckChanges),
                null);
        }

        internal IUpdateResult SetSelectorAndUpdate(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            string selector,
            UpdateFlags updFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            ICmdNotifier updateNotifier,
            IRunMergeDuringUpdate mergeForUpdateController)
        {
            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Update);

            try
            {
                bool skipCheckChanges = IsFlagSet(
                    setSelectorFlags, SetSelectorFlags.SkipCheckChanges);

                bool isDynamicWorkspace = IsDynamicWorkspace.Check(wkInfo);

                WorkspaceSelector wkSelector = DoSetSelector(
                    wkInfo, isDynamicWorkspace,
                    selector, skipCheckChanges, pendingChangesBeforeSwitch);

                // A null selector means the pending-changes check stopped the switch; an empty
                // result is returned rather than an error.
                if (wkSelector == null)
                    return new StandardUpdateResult(null);

                // A dynamic workspace whose selector went through the handler's SetSelector waits
                // for the progress file and skips UpdateLauncher; with SkipCheckChanges it was set
                // WithoutUpdate, so the regular update runs.
                if (isDynamicWorkspace && !skipCheckChanges)
                {
                    WaitForNewSelectorLoader(wkInfo);
                    return new StandardUpdateResult(null);
                }

                return DoUpdate(wkInfo, formatString, xmlConfig,
                    updFlags, updateNotifier, mergeForUpdateController);
            }
            finally
            {
                // The Update lock is released even when the pending-changes check or the triggers
                // throw.
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Polls the workspace's plastic.setselectorprogress file every 100 ms until its first byte
        /// is 1. A read error, such as the file not existing yet, is logged as a warning and
        /// polling continues. The time waited is then logged from the Environment.TickCount
        /// difference.
        /// </summary>
        static void WaitForNewSelectorLoader(WorkspaceInfo wkInfo)
        {
            int tickCount = Environment.TickCount;
            string rwiProgressFile = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, "plastic.setselectorprogress");

            bool bIsUpdateFinished = false;

            do
            {
                try
                {
                    using (FileStream fs = new FileStream(rwiProgressFile, FileMode.Open, FileAccess.Read))
                    {
                        // An empty file makes ReadByte return -1, which counts as not finished.
                        bIsUpdateFinished = fs.ReadByte() == 1;
                    }
                }
                catch (Exception ex)
                {
                    mLog.WarnFormat("Error reading the setselector progress from plasticfs. Error: {0}", ex.Message);
                }

                if (!bIsUpdateFinished)
                    System.Threading.Thread.Sleep(100);
            } while (!bIsUpdateFinished);

            mLog.InfoFormat("Waited {0} ms for plasticfs selector update.",
                (Environment.TickCount - tickCount));
        }

        IUpdateResult DoUpdate(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags flags,
            ICmdNotifier updateNotifier,
            IRunMergeDuringUpdate mergeForUpdateController)
        {
            NotifyStatusMessage(
                BaseCommandsLocalization.Name.UpdatingWorkspace);

            // An explicit update notifier takes precedence over the command's own notifier.
            UpdateLauncher updateLauncher = new UpdateLauncher(
                wkInfo, flags,
                updateNotifier != null ?
                    updateNotifier : mCmdNotifier);

            return updateLauncher.Launch(
                wkInfo.ClientPath, formatString,
                xmlConfig, mergeForUpdateController);
        }

        WorkspaceSelector DoSetSelector(
            WorkspaceInfo wkInfo,
            bool isDynamicWorkspace,
            string selector,
            bool skipCheckChanges,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch)
        {
            // With SkipCheckChanges no pending-changes check runs at all, including the
            // restrictions on controlled changes.
            if (!skipCheckChanges &&
                !PendingChangesAllowsOperation(wkInfo, selector, pendingChangesBeforeSwitch))
            {
                return null;
            }

            NotifyStatusMessage(
                BaseCommandsLocalization.Name.SettingNewSelector);

            // The before triggers run ahead of the empty-selector check, so they also fire for a
            // blank selector that is then rejected.
            TriggerManager.RunSetSelectorTriggers(
                EnumTriggerEventType.before, wkInfo, selector);

            // A selector made only of whitespace is rejected the same way as null.
            if (selector == null || string.Equals(selector.Trim(),string.Empty))
            {
                throw new CmClientException("ERROR_EMPTY_SELECTOR");
            }

            WorkspaceSelector currentSelector = null;

            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.SetSelector);

            try
            {
                // Only a dynamic workspace with SkipCheckChanges uses WithoutUpdate; every other
                // case goes through the selector handler's SetSelector.
                currentSelector = (isDynamicWorkspace && skipCheckChanges) ?
                    SetDynamicWkSelector.WithoutUpdate(wkInfo, selector, mSelHandler) :
                    mSelHandler.SetSelector(wkInfo, selector);
            }
            finally
            {
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }

            TriggerManager.RunSetSelectorTriggers(
                EnumTriggerEventType.after, wkInfo, selector);

            return currentSelector;
        }

        bool PendingChangesAllowsOperation(
            WorkspaceInfo wkInfo,
            string newSelector,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch)
        {
            // Under the Shelve action the controlled-changes restrictions are skipped, because
            // PendingChangesBeforeSwitch shelves and undoes those changes before the switch.
            if (HasControlledChanges(wkInfo) &&
                ClientConfig.Get().GetPendingChangesOnSwitchAction() !=
                Codice.Client.Common.UserAction.Shelve)
            {
                CheckRestrictionsWithControlledChanges(wkInfo, newSelector);
            }

            if (pendingChangesBeforeSwitch == null)
                return true;

            return pendingChangesBeforeSwitch.AllowOperation(wkInfo);
        }

        void NotifyStatusMessage(BaseCommandsLocalization.Name statusMsgKey)
        {
            if (mCmdNotifier == null && mProgressNotifier == null)
                return;

            string statusMsg =
                    BaseCommandsLocalization.GetString(statusMsgKey);

            // The status text goes through NotifyRawMessage tagged STAGE, and then to the progress
            // notifier if one is set.
            NotifyRawMessage(statusMsg, "STAGE", statusMsg);

            if (mProgressNotifier == null)
                return;

            ProgressEventArgs progressArgs = new ProgressEventArgs(statusMsg);
            mProgressNotifier.SetProgressElement(progressArgs);
        }

        void CheckRestrictionsWithControlledChanges(WorkspaceInfo wkInfo, string newSelector)
        {
            // The selector is parsed with false to look for label or shelve targets; a switch to
            // any label or shelve is refused while controlled changes exist.
            WorkspaceSelector wkSel = mSelHandler.GetSelectorFromText(newSelector, false);

            if (IsSwitchToLabel(wkSel) || IsSwitchToShelve(wkSel))
            {
                throw BuildPendingChangesError();
            }

            // The selector is parsed again with true for the repository, branch and changeset
            // checks, each of which throws PendingChangesException on a mismatch.
            wkSel = mSelHandler.GetSelectorFromText(newSelector, true);

            CheckSameRepInfo(wkInfo, wkSel);

            CheckSameBranch(wkInfo, wkSel);

            CheckSameChangeset(wkInfo, wkSel);
        }

        PendingChangesException BuildPendingChangesError()
        {
            return new PendingChangesException(
                "CANNOT_SWITCH_WITH_PENDING_CHANGES");
        }

        void CheckSameRepInfo(WorkspaceInfo wkInfo, WorkspaceSelector newWkSel)
        {
            WorkspaceTreeNode wkTreeNode = mTreeHandler.WkGetWorkspaceTreeNode(wkInfo.ClientPath);

            // Without a tree node for the workspace root there is nothing to compare, so the check
            // passes.
            if (wkTreeNode == null)
                return;

            RepositoryInfo targetRepInfo = mSelHandler.GetTargetRepInfo(newWkSel);

            bool bSameServer = ServerLocator.Get().AreSameServer(wkTreeNode.RepSpec.Server, targetRepInfo.Server);
            bool bSameRepId = wkTreeNode.RevInfo.RepId.Equals(targetRepInfo.Id);

            // Both the server and the repository id must match the target; if either differs, the
            // switch is refused.
            if (bSameServer && bSameRepId) return;

            throw BuildPendingChangesError();
        }

        void CheckSameBranch(WorkspaceInfo wkInfo, WorkspaceSelector newWkSel)
        {
            long loadedBranchId = mTreeHandler.GetLoadedBranchIdBasedOnChanges(wkInfo);

            // A loaded branch id of -1 skips the branch comparison.
            if (loadedBranchId == -1)
                return;

            BranchInfo targetBranch = mSelHandler.GetTargetBranchInfo(newWkSel);

            if (loadedBranchId == targetBranch.Id)
                return;

            throw BuildPendingChangesError();
        }

        void CheckSameChangeset(WorkspaceInfo wkInfo, WorkspaceSelector newWkSel)
        {
            long loadedChangesetId = mTreeHandler.GetLoadedChangeset(
                wkInfo);

            // A loaded changeset of -1 skips the check. For example, loaded 12 with target 15
            // throws, while loaded 12 with target 12 passes.
            if (loadedChangesetId == -1)
                return;

            long targetChangeset = mSelHandler.GetTargetChangeset(newWkSel);

            if (loadedChangesetId == targetChangeset)
                return;

            throw BuildPendingChangesError();
        }

        static bool IsSwitchToLabel(WorkspaceSelector wkSel)
        {
            // True as soon as any item selector in any repository selector names a label.
            foreach (RepositorySelector repSel in wkSel.Selectors)
                foreach (ItemSelector itemSel in repSel.items)
                    if (itemSel.label != null)
                        return true;

            return false;
        }

        static bool IsSwitchToShelve(WorkspaceSelector wkSel)
        {
            foreach (RepositorySelector repSel in wkSel.Selectors)
                foreach (ItemSelector itemSel in repSel.items)
                    if (itemSel.shelve != null)
                        return true;

            return false;
        }

        bool HasControlledChanges(WorkspaceInfo wkInfo)
        {
            // A non-null changes tree is taken as having controlled changes.
            return BaseCommandsImpl.GetChangesTree(wkInfo) != null;
        }

        static bool IsFlagSet(SetSelectorFlags flags, SetSelectorFlags mask)
        {
            // Every bit of mask must be set in flags; any one bit missing gives false.
            return (flags & mask) == mask;
        }

        ISelectorHandler mSelHandler;
        IWorkspaceTreeHandler mTreeHandler;
        IProgressNotifier mProgressNotifier;

        static ILog mLog = LogManager.GetLogger("SetSelector");
    }
}
