/*
 * Turns a resolved switch target into a new workspace selector and applies it. Each public
 * SwitchTo method reports a performing-switch stage and wraps the target in a selector entry. It
 * then gets the rewritten selector from the server's selector handler and hands it to
 * SetSelectorCmdImpl, together with the flags, notifiers and pending-changes controller captured
 * at construction. Instances come only from Build, which creates the pending-changes controller
 * unless SkipCheckChanges is set.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Common.EventTracking;
using Codice.Client.Commands.WkTree;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    class SwitchToBranchCmdImpl : CmdImpl
    {
        internal static SwitchToBranchCmdImpl Build(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags updFlags,
            SetSelectorFlags setSelectorFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier cmdNotifier,
            ICmdNotifier updateNotifier,
            IRunMergeDuringUpdate mergeController)
        {
            PendingChangesBeforeSwitch pcbsCtrl = null;

            // With SkipCheckChanges set, the controller stays null and is passed along as null to
            // the selector update.
            if ((setSelectorFlags & SetSelectorFlags.SkipCheckChanges) !=
                SetSelectorFlags.SkipCheckChanges)
            {
                pcbsCtrl = BuildPendingChangesBeforeSwitch(
                    updFlags, questioner, shelveQuestioner, shelveOperations,
                    progressNotifier, cmdNotifier);
            }

            return new SwitchToBranchCmdImpl(
                wkInfo,
                formatString,
                xmlConfig,
                updFlags,
                setSelectorFlags,
                pcbsCtrl,
                progressNotifier,
                cmdNotifier,
                updateNotifier,
                mergeController);
        }

        internal static PendingChangesBeforeSwitch BuildPendingChangesBeforeSwitch(
            Codice.Client.Commands.UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier cmdNotifier)
        {
            // The CANNOT_SWITCH_WITH_PENDING_CHANGES key is handed to the controller along with
            // the questioners and shelve operations that decide how pending changes are handled.
            return PendingChangesBeforeSwitch.Instance(
                "CANNOT_SWITCH_WITH_PENDING_CHANGES", updFlags,
                questioner, shelveQuestioner, shelveOperations,  progressNotifier, cmdNotifier);
        }

        /// <summary>
        /// Asks the server to rewrite the workspace's current selector for this one entry. Only the
        /// CmException key meaning no repository was found for a single-rule selector falls back to
        /// a selector built from the entry alone. Every other exception propagates.
        /// </summary>
        internal static string BuildNewSelector(
            WorkspaceInfo wkInfo,
            SwitchToSelectorEntry switchEntry)
        {
            try
            {
                ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

                return selectorHandler.SwitchWorkspaceSelector(
                    wkInfo, new SwitchToSelectorEntry[] { switchEntry });
            }
            catch (CmException ex)
            {
                if (ex.KeyMessage != "SWITCH_SELECTOR_ERROR_NO_REP_FOUND_ONLY_ONE_RULE")
                    throw;

                return SelectorBuilder.GetSelectorFromSwitchEntry(switchEntry);
            }
        }

        public IUpdateResult SwitchToLabel(
            RepositoryInfo repInfo,
            MarkerInfo mk)
        {
            NotifyPerformingSwitchStatus();

            return SwitchTo(
                new SwitchToLabelSelectorEntry(
                    repInfo, mk.Name));
        }

        public IUpdateResult SwitchToBranch(
            RepositoryInfo repInfo,
            BranchInfo br)
        {
            NotifyPerformingSwitchStatus();

            return SwitchTo(
                new SwitchToBranchSelectorEntry(
                    repInfo, br.Name));
        }

        public IUpdateResult SwitchToChangeset(
            RepositoryInfo repInfo,
            BranchInfo br,
            ChangesetInfo cs)
        {
            NotifyPerformingSwitchStatus();

            // The entry carries the branch name supplied by the caller and the changeset id as
            // text.
            return SwitchTo(
                new SwitchToChangesetSelectorEntry(
                    repInfo, br.Name, cs.ChangesetId.ToString()));
        }

        internal IUpdateResult SwitchToShelve(
            RepositoryInfo repInfo,
            ChangesetInfo shInfo)
        {
            NotifyPerformingSwitchStatus();

            // The id is negated before being turned into text, so a ChangesetId of 7 is sent as
            // "-7".
            return SwitchTo(
                new SwitchToShelveSelectorEntry(
                    repInfo, (-shInfo.ChangesetId).ToString()));
        }

        IUpdateResult SwitchTo(SwitchToSelectorEntry switchEntry)
        {
            string newSelector = BuildNewSelector(mWkInfo, switchEntry);
            return SetSelectorAndUpdate(newSelector);
        }

        /// <summary>
        /// A new SetSelectorCmdImpl is created on each call and receives every option stored at
        /// construction, including the possibly null pending-changes controller.
        /// </summary>
        IUpdateResult SetSelectorAndUpdate(string selector)
        {
            SetSelectorCmdImpl setSelectorImpl = new SetSelectorCmdImpl(
                mCmdNotifier, mProgressNotifier);

            return setSelectorImpl.SetSelectorAndUpdate(
                mWkInfo, mFormatString, mXmlConfig,
                selector, mUpdFlags, mSetSelectorFlags,
                mPendingChangesBeforeSwitch, mUpdateNotifier,
                mMergeForUpdateController);
        }

        /// <summary>
        /// Does nothing when there is neither a progress notifier nor a command notifier. Otherwise
        /// it sends the localized message as a raw STAGE message and, when a progress notifier
        /// exists, also as a progress element.
        /// </summary>
        void NotifyPerformingSwitchStatus()
        {
            if (mProgressNotifier == null &&
                mCmdNotifier == null)
                return;

            string message = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PerformingSwitch);

            NotifyRawMessage(message, "STAGE", message);

            if (mProgressNotifier == null)
                return;

            mProgressNotifier.SetProgressElement(
                new ProgressEventArgs(message));
        }

        /// <summary>
        /// Private, so Build alone decides whether the pending-changes controller exists. The
        /// command notifier goes to the base constructor instead of being stored here.
        /// </summary>
        SwitchToBranchCmdImpl(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags updFlags,
            SetSelectorFlags setSelectorFlags,
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch,
            IProgressNotifier progressNotifier,
            ICmdNotifier notifier,
            ICmdNotifier updateNotifier,
            IRunMergeDuringUpdate mergeController)
            : base(notifier)
        {
            mWkInfo = wkInfo;
            mFormatString = formatString;
            mXmlConfig = xmlConfig;
            mUpdFlags = updFlags;
            mSetSelectorFlags = setSelectorFlags;
            mPendingChangesBeforeSwitch = pendingChangesBeforeSwitch;
            mProgressNotifier = progressNotifier;
            mUpdateNotifier = updateNotifier;
            mMergeForUpdateController = mergeController;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mFormatString;
        readonly XmlOutputConfig mXmlConfig;
        readonly UpdateFlags mUpdFlags;
        readonly SetSelectorFlags mSetSelectorFlags;
        readonly PendingChangesBeforeSwitch mPendingChangesBeforeSwitch;
        readonly IProgressNotifier mProgressNotifier;
        readonly ICmdNotifier mUpdateNotifier;
        readonly IRunMergeDuringUpdate mMergeForUpdateController;
    }
}
