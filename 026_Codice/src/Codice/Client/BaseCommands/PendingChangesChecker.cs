/*
 * Decides whether an operation may proceed when the workspace has pending changes, based on the
 * configured pending-changes-on-switch action. Instance chooses which kinds of changes the status
 * search looks for. AllowOperation reads the setting, searches only when needed, and then allows
 * the operation, throws, or asks the user. The notifiers and the questioner are all optional.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class PendingChangesChecker
    {
        private PendingChangesChecker(
            string errorMsgId,
            WorkspaceStatusOptions statusOptions,
            IContinueWithPendingChangesQuestioner questioner,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            mErrorMsgId = errorMsgId;
            mStatusOptions = statusOptions;
            mQuestioner = questioner;
            mProgressNotifier = progressNotifier;
            mNotifier = notifier;
        }

        internal static PendingChangesChecker Instance(
            string errorMsgId,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier)
        {
            // A fast update widens the search, giving FindChanged | FindLocallyDeleted |
            // ShowHiddenChanges. Otherwise only changed items are looked for.
            WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.FindChanged;
            if (UpdateFlagsReader.IsFastUpdate(updFlags))
            {
                statusOptions |= WorkspaceStatusOptions.FindLocallyDeleted;
                statusOptions |= WorkspaceStatusOptions.ShowHiddenChanges;
            }

            return new PendingChangesChecker(
                errorMsgId,
                statusOptions,
                questioner,
                progressNotifier,
                notifier);
        }

        internal bool AllowOperation(WorkspaceInfo wkInfo)
        {
            UserAction pendingChangesOnSwitchAction =
                ClientConfig.Get().GetPendingChangesOnSwitchAction();

            // Any action other than Warn or Fail skips the search entirely and allows the
            // operation.
            if (!NeedCheckLocalChanges(pendingChangesOnSwitchAction))
                return true;

            if (!HasChangedItems(wkInfo))
                return true;

            // With Fail, found changes raise a PendingChangesException carrying the stored message
            // id. With Warn, the decision goes to the questioner.
            if (pendingChangesOnSwitchAction == UserAction.Fail)
            {
                throw BuildError();
            }

            return ContinueWithPendingChanges();
        }

        private System.Exception BuildError()
        {
            return new PendingChangesException(mErrorMsgId);
        }

        private bool NeedCheckLocalChanges(UserAction pendingChangesOnSwitchAction)
        {
            return pendingChangesOnSwitchAction == UserAction.Warn ||
                pendingChangesOnSwitchAction == UserAction.Fail;
        }

        private bool HasChangedItems(WorkspaceInfo wkInfo)
        {
            NotifySearchingChanges();

            // Runs a full workspace status with the chosen options, which may be slow; that is why
            // progress is reported first.
            WorkspaceStatusCmdImpl statusCmd = new WorkspaceStatusCmdImpl(null);
            System.Collections.IList changes = statusCmd.GetChanges(
                wkInfo, mStatusOptions, new MovedMatchingOptions()).Changes;

            // A null or empty change list counts as no pending changes.
            return changes != null && changes.Count > 0;
        }

        private void NotifySearchingChanges()
        {
            // Returns early when neither notifier is set. Otherwise each non-null notifier
            // receives the same localized message.
            if (mNotifier == null && mProgressNotifier == null)
                return;

            string messageSearching = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.SearchingForChanged);

            if (mNotifier != null)
            {
                mNotifier.NotifyMessage(messageSearching);
            }

            if (mProgressNotifier == null)
                return;

            mProgressNotifier.SetProgressElement(
                new ProgressEventArgs(messageSearching));
        }

        private bool ContinueWithPendingChanges()
        {
            // Without a questioner, the Warn action behaves as a refusal.
            if (mQuestioner == null)
                return false;

            return mQuestioner.ContinueWithPendingChanges();
        }

        string mErrorMsgId;
        IContinueWithPendingChangesQuestioner mQuestioner;
        IProgressNotifier mProgressNotifier;
        ICmdNotifier mNotifier;
        WorkspaceStatusOptions mStatusOptions;
    }
}
