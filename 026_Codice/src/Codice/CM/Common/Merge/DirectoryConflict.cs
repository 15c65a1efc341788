using System;
using System.Collections.Generic;

namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// Base for directory merge conflicts; the resolution is held as at most one difference to
    /// apply and one to undo, both null until resolved or when the destination is kept.
    /// </summary>
    [Serializable]
    public abstract class DirectoryConflict :
        MergeConflict
    {
        public abstract string GetUnlocalizedName();

        /// <summary>
        /// Returns true if the conflict has been resolved.
        /// </summary>
        /// <returns></returns>
        public bool IsResolved()
        {
            return bIsResolved;
        }

        /// <summary>
        /// Returns if the source and destination conflicts are the same type.
        ///
        /// Example: if the source is a checkout of a changed directory and the destination is a checkout
        /// of a removed directory this method will return false.
        /// </summary>
        /// <returns></returns>
        public bool SourceAndDestinationAreSameType()
        {
            RevisionInfo rev1 = SrcDiff.RevInfo;
            RevisionInfo rev2 = DstDiff.RevInfo;

            // A side without revision info can never be counted as the same type, so null on
            // either side gives false.
            if (rev1 == null || rev2 == null)
                return false;

            return rev1.Type == rev2.Type;
        }

        /// <summary>
        /// Xlink conflicts can choose between an exploded merge or no result.
        /// The resolution "destination" doesn't change the merge result.
        /// </summary>
        public virtual bool ResolutionChangesMergeResult()
        {
            return true;
        }

        /// <summary>
        /// Returns true if the resolution is the destination and no additional operation is needed.
        /// </summary>
        public virtual bool HasDestinationResolution()
        {
            // Only a resolved conflict with neither an operation to apply nor one to undo keeps
            // the destination, which needs no further work on the tree.
            return bIsResolved && mOpToApply == null && mOpToUndo == null;
        }

        /// <summary>
        /// Returns true if the conflict resolution implies additional operations over the object tree.
        /// </summary>
        public virtual bool HasOperationsToApply()
        {
            //no operation required to allow keep destination
            return (mOpToApply != null);
        }

        /// <summary>
        /// Returns true if the conflict resolution implies additional undo operations over the object tree.
        /// </summary>
        public bool HasOperationsToUndo()
        {
            return (mOpToUndo != null);
        }

        /// <summary>
        /// Returns the list of operations to apply in order to resolve the conflict.
        ///
        /// Example: if the conflict has been resolved keeping the source will return the source
        /// operations to undelete the item.
        /// </summary>
        public virtual List<Difference> GetOperationsToApply()
        {
            // Always a new list, holding zero or one element, so callers never get null.
            List<Difference> operations = new List<Difference>();
            if (mOpToApply != null) operations.Add(mOpToApply);
            return operations;
        }

        /// <summary>
        /// Returns the list of undo operations to apply in order to resolve the conflict.
        /// </summary>
        public virtual List<Difference> GetOperationsToUndo()
        {
            List<Difference> operations = new List<Difference>();
            if (mOpToUndo != null) operations.Add(mOpToUndo);
            return operations;
        }

        /// <summary>
        /// Returns the operation that has been discarded because of the conflict resolution.
        /// </summary>
        public Difference GetDiscardedOperationToUndo()
        {
            // When the source was kept nothing from it is discarded; otherwise the source change
            // is what was dropped.
            if (mOpToApply == mSrcDiff) return null;
            return mSrcDiff;
        }

        /// <summary>
        /// Returns the operation that has been discarded because of the conflict resolution.
        /// </summary>
        public Difference GetDiscardedOperationToApply()
        {
            // Both discarded getters key off whether the source was kept, so an unresolved
            // conflict also reports its destination change as discarded.
            if (mOpToApply == mSrcDiff) return null;
            return mDstDiff;
        }

        // <summary>
        // Marks a conflict as not resolved.
        //  </summary>
        public virtual void SetAsUnsolved()
        {
            // Clears both operations as well as the flag, so a later resolution starts from the
            // destination state.
            bIsResolved = false;
            mOpToApply = null;
            mOpToUndo = null;
        }

        internal Difference OpToApply
        {
            get { return mOpToApply; }
            set { mOpToApply = value; }
        }
        internal Difference OpToUndo
        {
            get { return mOpToUndo; }
            set { mOpToUndo = value; }
        }
        public bool SetIsResolved(bool isResolved)
        {
            // Only the flag changes; the operations to apply and undo stay as they were.
            return bIsResolved = isResolved;
        }

        // Information about what difference to undo and apply to this
        // conflict in order to perform the requested resolution.
        protected Difference mOpToApply;
        protected Difference mOpToUndo;
        // Keeps the flag specifying whether this conflict has been
        // resolved or is yet to be resolved.
        protected bool bIsResolved = false;
    }
}
