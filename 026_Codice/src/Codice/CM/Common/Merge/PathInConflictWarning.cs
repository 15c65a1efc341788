namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// Warns that a path needed renaming to NewName because of a conflict.
    /// </summary>
    [System.Serializable]
    public class PathInConflictWarning
    {
        /// <summary>
        /// Defaults to an undo operation.
        /// </summary>
        public PathInConflictWarning(
            Difference diff, string newName) : this(diff, newName, false)
        {}

        public PathInConflictWarning(
            Difference diff, string newName, bool bIsOperationToApply)
        {
            this.mDiff = diff;
            this.mNewName = newName;
            this.mbIsApplyOperation = bIsOperationToApply;
        }

        public string NewName { get { return mNewName; } }

        public Difference Diff { get { return mDiff; } }

        public bool IsApplyOperation { get { return mbIsApplyOperation; } }

        public bool IsUndoOperation { get { return !mbIsApplyOperation; } }

        protected Difference mDiff;
        protected string mNewName;
        protected bool mbIsApplyOperation = false;
    }
}
