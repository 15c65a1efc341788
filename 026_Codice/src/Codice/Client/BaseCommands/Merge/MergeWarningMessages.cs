/*
 * Builds the user-facing warnings reported during a merge, each pairing a localized text with a
 * severity. MergeWarningMessage holds the text and the severity, and the static factories in
 * MergeWarningMessages pick the localized string for each kind of discarded change or conflict.
 * The discarded-change, delete-delete and file-system-protection factories each return a fixed
 * text at Info severity. The path-in-conflict factory formats the affected path and the new name
 * into its text and reports it at Warning severity.
 */
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Both properties have setters, so text and severity can be changed after construction.
    /// </summary>
    public class MergeWarningMessage
    {
        private string mMessage;
        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        private MergeWarningSeverity mSeverity;
        public MergeWarningSeverity Severity
        {
            get { return mSeverity; }
            set { mSeverity = value; }
        }

        public MergeWarningMessage(string message, MergeWarningSeverity severity)
        {
            mMessage = message;
            mSeverity = severity;
        }
    }

    public class MergeWarningMessages
    {
        public static MergeWarningMessage GetDiscardedChangedWarningMessage(DiffChanged diff)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedChangedWarningMessage),
                MergeWarningSeverity.Info);
        }

        public static MergeWarningMessage GetDiscardedMovedWarningMessage(DiffMoved diff)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedMovedWarningMessage),
                MergeWarningSeverity.Info);
        }

        public static MergeWarningMessage GetDiscardedDeleteWarningMessage(DiffChanged diff)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedDeleteWarningMessage),
                MergeWarningSeverity.Info);
        }

        public static MergeWarningMessage GetDiscardedAddWarningMessage(DiffChanged diff)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedAddedWarningMessage),
                MergeWarningSeverity.Info);
        }

        public static MergeWarningMessage GetDeleteDeleteWarningMessage(DeleteDeleteWarning deleteWarning)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeleteDeleteWarningMessage),
                MergeWarningSeverity.Info);
        }

        public static MergeWarningMessage GetDiscardedFSProtectionWarningMessage(DiffChanged diff)
        {
            return new MergeWarningMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DiscardedFsProtectionWarningMessage),
                MergeWarningSeverity.Info);
        }

        /// <summary>
        /// The localized template takes the conflicting path as its first format argument and the
        /// new name as its second.
        /// </summary>
        public static MergeWarningMessage GetPathInConflictWarningMessage(PathInConflictWarning warning)
        {
            string newName = warning.NewName;
            string path = warning.Diff.Path;

            // When the warning is for an undo and the diff is a move, the move's source path is
            // reported. Any other diff, or an undo of a non-move, keeps warning.Diff.Path.
            if (warning.IsUndoOperation)
            {
                DiffMoved movedDiff = warning.Diff as DiffMoved;

                if(movedDiff != null)
                {
                    path = movedDiff.SrcPath;
                }
            }

            // Warning severity here, unlike the Info used by the other factories.
            return new MergeWarningMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.PathInConflictWarningMessage),
                    path,
                    newName),
                MergeWarningSeverity.Warning);
        }
    }
}
