using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Checks in (or shelves) the changes under some paths of a partial workspace: first the
    /// local changes the options ask for (moves, deletes found on disk) are applied to the
    /// workspace, then the changes under the paths, recursively, go through one CheckinOperation.
    /// Progress is kept from construction on, so a progress printer can poll it before and while
    /// the check-in runs.
    /// </summary>
    public class PartialCheckinCmdImpl : CmdImpl
    {
        public PartialCheckinCmdImpl(ICmdNotifier notifier, WorkspaceInfo wkInfo)
            : base(notifier)
        {
            mWkInfo = wkInfo;
        }

        public CheckinProgress Progress { get { return mProgress; } }

        /// <summary>
        /// True once PartialCheckin started a shelve rather than a check-in.
        /// </summary>
        public bool IsShelve { get { return mbShelve; } }

        /// <summary>
        /// With no change types to apply nothing is done and true is returned. Otherwise false
        /// when dependencies blocked the apply (they are printed through the notifier); errors of
        /// single items are returned, not thrown.
        /// </summary>
        public bool ApplyChanged(
            ApplyLocalChangesOptions options,
            List<string> paths,
            out List<ItemError> errors)
        {
            errors = new List<ItemError>();

            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                return true;

            List<string> skippedLocks;
            List<ItemError> applyErrors;

            bool bResult = ApplyLocalChangesCmd.ApplyChanges(
                mWkInfo, paths, options, mCmdNotifier, out skippedLocks, out applyErrors);

            if (applyErrors != null)
                errors.AddRange(applyErrors);

            return bResult;
        }

        /// <summary>
        /// Returns null when there is nothing to check in under the paths. With bIgnoreFailed the
        /// items that fail are left out and returned in errors instead of failing the check-in.
        /// An issue tracker that fails to log the check-in is reported as an error, without failing
        /// the check-in.
        /// </summary>
        public CheckinTree PartialCheckin(
            List<string> paths,
            string comment,
            bool bKeepLock,
            bool bIgnoreFailed,
            bool bShelve,
            out List<ItemError> errors)
        {
            mbShelve = bShelve;

            CheckinOperation operation = new CheckinOperation(
                mWkInfo, mProgress, bKeepLock, bShelve);

            lock (mLock)
                mOperation = operation;

            string logCheckinInIssueTrackerErrorMessage;

            CheckinTree result = operation.Checkin(
                paths.ToArray(),
                comment,
                true,
                bIgnoreFailed,
                out logCheckinInIssueTrackerErrorMessage,
                out errors);

            // The check-in itself is done; the issue tracker's failure is only reported.
            if (!string.IsNullOrEmpty(logCheckinInIssueTrackerErrorMessage))
                NotifyIssueTrackerError(logCheckinInIssueTrackerErrorMessage);

            return result;
        }

        /// <summary>
        /// Refreshes the progress's current upload block; nothing before the check-in started.
        /// </summary>
        public void UpdateCurrentUploadBlock()
        {
            CheckinOperation operation;
            lock (mLock)
                operation = mOperation;

            if (operation == null)
                return;

            operation.UpdateCurrentUploadBlock();
        }

        void NotifyIssueTrackerError(string message)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyError(message);
        }

        CheckinOperation mOperation;
        bool mbShelve;

        readonly CheckinProgress mProgress = new CheckinProgress();
        readonly WorkspaceInfo mWkInfo;
        readonly object mLock = new object();
    }
}
