/*
 * Adds a third choice to keep-one-side resolution: apply the source and also rename the
 * destination item through a separate move, which is listed before the source operation.
 */
using System.Collections.Generic;

namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public abstract class RenameResolutionConflict :
        KeepSrcDstResolutionConflict, IRenameResolution
    {
        internal DiffMoved DestinationRenameToApply
        {
            get { return mDestinationRenameToApply; }
            set { mDestinationRenameToApply = value; }
        }

        /// <summary>
        /// Marks the conflict resolved with the source applied and nothing undone; the rename move
        /// is built from the destination difference and the new name.
        /// </summary>
        public void RenameDestination(string newName)
        {
            bIsResolved = true;
            mOpToApply = mSrcDiff;
            mOpToUndo = null;
            mDestinationRenameToApply = MergePathOperations.RenameDestination(mDstDiff, newName);
        }

        public override bool HasOperationsToApply()
        {
            return mOpToApply != null || mDestinationRenameToApply != null;
        }

        public override bool HasDestinationResolution()
        {
            // The destination wins only when neither a source operation nor a rename is pending.
            return mOpToApply == null && mDestinationRenameToApply == null;
        }

        public override List<Difference> GetOperationsToApply()
        {
            List<Difference> opsToApply = new List<Difference>();

            if (mDestinationRenameToApply != null)
                opsToApply.Add(mDestinationRenameToApply);

            if (mOpToApply != null)
                opsToApply.Add(mOpToApply);

            return opsToApply;
        }

        public override void SetAsUnsolved()
        {
            // Clears the rename too, so that HasOperationsToApply does not report a leftover one
            // afterwards.
            base.SetAsUnsolved();

            mDestinationRenameToApply = null;
        }

        DiffMoved mDestinationRenameToApply = null;
    }
}
