/*
 * Performs the partial switch. Each public method follows the same order: pause progress, ask
 * PendingChangesBeforePartialSwitch whether to proceed, resume, build the new selector, take an
 * update lock, set the selector between its before and after triggers, run the follow-up command
 * and unlock in finally. The follow-up is a workspace update, an update to a changeset, or a
 * reconfiguration of paths. The only state is the pending-changes helper, which Build passes to
 * the private constructor.
 */
using System.Collections.Generic;
using Codice.CM.WorkspaceServer;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;

using Codice.Client.Commands;
using Codice.Client.Common;

using Codice.Client.GameUI.Update;

using TransactionManager = Codice.CM.WorkspaceServer.TransactionManager;
using TriggerManager = Codice.Client.BaseCommands.Triggers.TriggerManager;

namespace Codice.Client.BaseCommands
{
    public class PartialSwitchCmdImpl : CmdImpl
    {
        /// <summary>
        /// Decides, for a given workspace, whether a switch may go ahead; it is created once in
        /// Build and used by every public method.
        /// </summary>
        readonly PendingChangesBeforePartialSwitch mPendingChangesBeforeSwitch;

        /// <summary>
        /// The constructor is private, so this is how callers get an instance; the same notifier
        /// goes to the base class and to the pending-changes helper.
        /// </summary>
        public static PartialSwitchCmdImpl Build(
            ICmdNotifier notifier,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations)
        {
            return new PartialSwitchCmdImpl(
                notifier,
                new PendingChangesBeforePartialSwitch(
                    shelveQuestioner,
                    shelveOperations,
                    notifier));
        }

        public List<OutOfDateItemsByMount> SetSelectorAndUpdate(
            RepositoryInfo repInfo, 
            WorkspaceInfo wkInfo,
            string branchName,
            UpdateProgress progress)
        {
            // Progress is paused while the pending-changes check runs, because that check carries
            // the shelve questioner and shelve operations.
            progress.Pause();

            // A refused switch returns an empty list, while a null selector result below returns
            // null, so callers can tell the two cases apart.
            if (!mPendingChangesBeforeSwitch.AllowOperation(wkInfo))
                return new List<OutOfDateItemsByMount>();

            progress.Resume();

            // The selector is built before the lock is taken; only setting it and updating happen
            // under the lock.
            string selector = SwitchToBranchCmdImpl.BuildNewSelector(
                wkInfo,
                new SwitchToBranchSelectorEntry(repInfo, branchName));

            // The update lock is released in finally, whether the update succeeds, returns early
            // or throws.
            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Update);
            try
            {
                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector));

                WorkspaceSelector sel = SetSelector(wkInfo, selector);

                if (sel == null)
                    return null;

                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace));

                // The update shares the caller's UpdateProgress, so its progress and error
                // messages reach the command that started the switch.
                PartialUpdateCmdImpl cmd = new PartialUpdateCmdImpl(
                    mCmdNotifier, progress);

                return cmd.PartialUpdate(wkInfo, null, false);
            }
            finally
            {
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        public List<OutOfDateItemsByMount> SetSelectorAndUpdateToChangeset(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            UpdateProgress progress)
        {
            progress.Pause();

            if (!mPendingChangesBeforeSwitch.AllowOperation(wkInfo))
                return new List<OutOfDateItemsByMount>();

            progress.Resume();

            // The changeset id becomes text for the selector entry and is cast to int for the
            // update below.
            string selector = SwitchToBranchCmdImpl.BuildNewSelector(
                wkInfo,
                new SwitchToChangesetSelectorEntry(repInfo, branchName, changesetId.ToString()));

            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Update);
            try
            {
                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector));

                WorkspaceSelector sel = SetSelector(wkInfo, selector);

                if (sel == null)
                    return null;

                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace));

                PartialUpdateCmdImpl cmd = new PartialUpdateCmdImpl(
                    mCmdNotifier, progress);

                // The whole workspace is updated to the changeset, with the client root passed as
                // the only path.
                return cmd.PartialUpdateToChangeset(wkInfo, new List<string>() { wkInfo.ClientPath }, (int)changesetId, false);
            }
            finally
            {
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Follows the same order as SetSelectorAndUpdate, but the last step configures the given
        /// paths and nothing is returned; a refused check or a null selector simply returns.
        /// </summary>
        public void SetSelectorAndConfigure(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            string branchName,
            List<ConfiguredPath> configuredPaths,
            UpdateProgress progress,
            bool bIgnoreCase,
            bool bSkipErrors)
        {
            progress.Pause();

            if (!mPendingChangesBeforeSwitch.AllowOperation(wkInfo))
                return;

            progress.Resume();

            string selector = SwitchToBranchCmdImpl.BuildNewSelector(
                wkInfo,
                new SwitchToBranchSelectorEntry(repInfo, branchName));

            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Update);
            try
            {
                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SettingNewSelector));

                WorkspaceSelector sel = SetSelector(wkInfo, selector);

                if (sel == null)
                    return;

                NotifyRawMessage(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace),
                    "STAGE",
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UpdatingWorkspace));

                PartialConfigureCmdImpl cmd = new PartialConfigureCmdImpl(
                    mCmdNotifier, progress);

                // bIgnoreCase and bSkipErrors are passed through unchanged from the caller.
                cmd.PartialConfigure(
                    wkInfo, bIgnoreCase, configuredPaths, bSkipErrors);
            }
            finally
            {
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Wraps the selector change in set-selector triggers. The before triggers run first, then
        /// an empty or whitespace-only selector is rejected with ERROR_EMPTY_SELECTOR, then the
        /// selector is set and the after triggers run. If setting the selector throws, the after
        /// triggers do not run.
        /// </summary>
        static WorkspaceSelector SetSelector(
            WorkspaceInfo wkInfo, string selector)
        {
            TriggerManager.RunSetSelectorTriggers(
                EnumTriggerEventType.before, wkInfo, selector);

            if (selector == null || selector.Trim() == string.Empty)
                throw new CmClientException("ERROR_EMPTY_SELECTOR");

            WorkspaceSelector result = CmConnection.Get().GetSelectorHandler().
               SetSelector(wkInfo, selector);

            TriggerManager.RunSetSelectorTriggers(
                EnumTriggerEventType.after, wkInfo, selector);

            return result;
        }

        /// <summary>
        /// Private, so every instance comes from Build with its pending-changes helper already in
        /// place.
        /// </summary>
        PartialSwitchCmdImpl(
            ICmdNotifier notifier,
            PendingChangesBeforePartialSwitch pendingChangesBeforeSwitch)
            : base(notifier)
        {
            mPendingChangesBeforeSwitch = pendingChangesBeforeSwitch;
        }
    }
}
