/*
 * Decides whether a partial switch may go ahead when the workspace has pending changes. With no
 * changes it always proceeds. Otherwise it proceeds only when the client configuration says
 * Shelve, both collaborators were supplied and the user agrees. In that case the changes are
 * applied, shelved and then undone, in that order. Any other configuration throws.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class PendingChangesBeforePartialSwitch
    {
        internal PendingChangesBeforePartialSwitch(
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier)
        {
            mShelveQuestioner = shelveQuestioner;
            mShelveOperations = shelveOperations;
            mNotifier = notifier;
        }

        /// <summary>
        /// Returns true when the switch can continue and false when the user declines to shelve. It
        /// throws CmClientException when the configured action is not Shelve or when the questioner
        /// or the operations object is missing.
        /// </summary>
        internal bool AllowOperation(WorkspaceInfo wkInfo)
        {
            if (!HasPendingChanges(wkInfo, mNotifier))
                return true;

            UserAction userAction = ClientConfig.Get().GetPendingChangesOnSwitchAction();

            if (userAction != UserAction.Shelve ||
                mShelveQuestioner == null ||
                mShelveOperations == null)
            {
                throw new CmClientException("CANNOT_SWITCH_WITH_PENDING_CHANGES");
            }

            if (!mShelveQuestioner.ShelvePendingChanges())
                return false;

            // Undo comes last, so the changes leave the workspace only after the shelve has run.
            mShelveOperations.ApplyLocalChanges(wkInfo);
            mShelveOperations.ShelvePendingChanges(wkInfo);
            mShelveOperations.UndoPendingChanges(wkInfo);

            return true;
        }

        /// <summary>
        /// The notifier is optional and only announces the search stage. The status search covers
        /// controlled changes plus locally changed files. A null or empty change list counts as no
        /// pending changes.
        /// </summary>
        static bool HasPendingChanges(WorkspaceInfo wkInfo, ICmdNotifier notifier)
        {
            if (notifier != null)
            {
                string stage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SearchingForChanged);

                notifier.NotifyRawMessage(
                    stage,
                    "STAGE",
                    stage);
            }

            WorkspaceStatusOptions options = WorkspaceStatusOptions.FindAllControlledChanges;

            options |= WorkspaceStatusOptions.FindChanged;

            WorkspaceStatusCmdImpl statusImpl = new WorkspaceStatusCmdImpl(null);

            List<ChangeInfo> changes = statusImpl.GetChanges(wkInfo, options, new MovedMatchingOptions()).Changes;

            return changes != null && changes.Count > 0;
        }

        readonly IShelvePendingChangesQuestioner mShelveQuestioner;
        readonly IShelveBeforeSwitchOperations mShelveOperations;
        readonly ICmdNotifier mNotifier;
    }
}
