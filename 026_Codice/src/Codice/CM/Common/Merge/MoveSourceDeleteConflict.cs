/*
 * Changes the apply and undo lists of a move/delete conflict for the case where the move sits on
 * the destination side.
 */
using System.Collections.Generic;

namespace Codice.CM.Common.Merge
{
    [System.Serializable]
    public class MoveSourceDeleteConflict : MoveDeleteConflict
    {
        public MoveSourceDeleteConflict(Difference src, Difference dst)
            : base(src, dst)
        {}

        public override List<Difference> GetOperationsToApply()
        {
            List<Difference> opsToApply = new List<Difference>();

            if (mOpToApply == null)
                return opsToApply;

            // The destination holds the move here, so a delete at its DstPath goes before the
            // chosen operation; the cast throws if mDstDiff is not a DiffMoved.
            if (!IsMoveDelete)
            {
                opsToApply.Add(BuildDeleteForMoveDst((DiffMoved)mDstDiff));
            }
            opsToApply.Add(mOpToApply);
            return opsToApply;
        }

        public override List<Difference> GetOperationsToUndo()
        {
            List<Difference> opsToApply = new List<Difference>();

            if (mOpToUndo == null)
                return opsToApply;

            // With the move on the destination side, nothing is undone even if an undo operation
            // was recorded.
            if (!IsMoveDelete)
            {
                return opsToApply;
            }
            opsToApply.Add(mOpToUndo);
            return opsToApply;
        }

        public override string GetUnlocalizedName()
        {
            return "MoveSourceDelete";
        }

        /// <summary>
        /// The delete reuses the move's revision info and protection at its destination path and
        /// parent.
        /// </summary>
        Difference BuildDeleteForMoveDst(DiffMoved mv)
        {
            return new DiffChanged(
                mv.RevInfo,
                mv.ItemFSProtection,
                mv.DstPath,
                mv.DstParentItemId,
                Difference.DiffNodeStatus.Deleted);
        }
    }
}
