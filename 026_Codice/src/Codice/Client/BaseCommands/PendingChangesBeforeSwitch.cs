/*
 * Decides whether a workspace switch may go ahead, based on its pending changes and the configured
 * pending-changes-on-switch action. Instance chooses the status search options from the update
 * flags. AllowOperation reads the action and runs a status search only when the action needs one.
 * It then throws, shelves, or asks whether to continue. For Shelve it asks the shelve questioner,
 * then runs the shelve operations in order: apply local changes, shelve, undo. Messages go to
 * whichever of the two notifiers were supplied.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class PendingChangesBeforeSwitch
    {
        internal static PendingChangesBeforeSwitch Instance(
            string errorMsgId,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            WorkspaceStatusOptions statusOptions =
                WorkspaceStatusOptions.FindChanged;

            // Fast updates also search for locally deleted items and hidden changes, so those
            // count as pending changes as well.
            if (UpdateFlagsReader.IsFastUpdate(updFlags))
            {
                statusOptions |= WorkspaceStatusOptions.FindLocallyDeleted;
                statusOptions |= WorkspaceStatusOptions.ShowHiddenChanges;
            }

            return new PendingChangesBeforeSwitch(errorMsgId, statusOptions,
                questioner, shelveQuestioner, shelveOperations, progressNotifier,
                notifier);
        }

        internal bool AllowOperation(WorkspaceInfo wkInfo)
        {
            UserAction action = ClientConfig.Get().GetPendingChangesOnSwitchAction();

            // Any action other than Warn, Fail or Shelve skips the status search and allows the
            // switch.
            if (!NeedCheckPendingChanges(action))
                return true;

            if (!HasPendingChanges(wkInfo, action))
                return true;

            // Fail throws with the caller's message id and does not ask anything.
            if (action == UserAction.Fail)
                throw new PendingChangesException(mErrorMsgId);

            // Shelving needs both the shelve questioner and the shelve operations; if either is
            // null, the Shelve action falls through to the continue question below.
            if (action == UserAction.Shelve &&
                mShelveQuestioner != null &&
                mShelveOperations != null)
            {
                // A refusal to shelve cancels the switch; it does not continue with the changes
                // left in place.
                if (!mShelveQuestioner.ShelvePendingChanges())
                    return false;

                mShelveOperations.ApplyLocalChanges(wkInfo);

                mShelveOperations.ShelvePendingChanges(wkInfo);

                mShelveOperations.UndoPendingChanges(wkInfo);

                return true;
            }

            // Without a questioner there is no one to ask, so pending changes block the operation.
            if (mQuestioner == null)
                return false;

            return mQuestioner.ContinueWithPendingChanges();
        }

        PendingChangesBeforeSwitch(
            string errorMsgId,
            WorkspaceStatusOptions statusOptions,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            mErrorMsgId = errorMsgId;
            mStatusOptions = statusOptions;
            mQuestioner = questioner;
            mShelveQuestioner = shelveQuestioner;
            mShelveOperations = shelveOperations;
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
        }

        bool NeedCheckPendingChanges(UserAction pendingChangesOnSwitchAction)
        {
            return pendingChangesOnSwitchAction == UserAction.Warn ||
                   pendingChangesOnSwitchAction == UserAction.Fail ||
                   pendingChangesOnSwitchAction == UserAction.Shelve;
        }

        bool HasPendingChanges(WorkspaceInfo wkInfo, UserAction pendingChangesOnSwitchAction)
        {
            NotifySearchingChanges();

            WorkspaceStatusOptions statusOptions = mStatusOptions;

            // Only the Shelve action adds FindAllControlledChanges, so controlled changes found
            // this way also count as pending.
            if (pendingChangesOnSwitchAction == UserAction.Shelve)
                statusOptions |= WorkspaceStatusOptions.FindAllControlledChanges;

            WorkspaceStatusCmdImpl workspaceStatus = new WorkspaceStatusCmdImpl(null);

            System.Collections.IList changes = workspaceStatus.GetChanges(
                wkInfo, statusOptions, new Codice.Client.Commands.MovedMatchingOptions()).Changes;

            // A null change list is treated the same as an empty one: no pending changes.
            return changes != null && changes.Count > 0;
        }

        void NotifySearchingChanges()
        {
            // With neither notifier set, the localized message is not even built.
            if (mNotifier == null && mProgressNotifier == null)
                return;

            string msg = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.SearchingForChanged);

            if (mNotifier != null)
            {
                mNotifier.NotifyMessage(msg);
            }

            if (mProgressNotifier == null)
                return;

            mProgressNotifier.SetProgressElement(new ProgressEventArgs(msg));
        }

        readonly string mErrorMsgId;
        readonly IContinueWithPendingChangesQuestioner mQuestioner;
        readonly IShelvePendingChangesQuestioner mShelveQuestioner;
        readonly IShelveBeforeSwitchOperations mShelveOperations;
        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mNotifier;
        readonly WorkspaceStatusOptions mStatusOptions; 
    }
}
