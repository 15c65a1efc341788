/*
 * Merges a directory conflict's work into one operation. When the conflict holds exactly one
 * operation to undo and one to apply, it looks at the status of each (moved, changed or deleted)
 * and sends the pair to a helper that builds a single Difference. It returns null when the pair is
 * not supported or the helper rejects it. Most helpers first check that both operations name the
 * same item, and they rebuild an xlink change as an xlink change so its Xlink is kept in the
 * result.
 */
using System.Collections;

namespace Codice.CM.Common.Merge
{
    public class OperationsMerger
    {
        /// <summary>
        /// Returns null unless both lists hold exactly one entry, so an empty list or one with
        /// several operations is never merged. Each entry is cast with as, so both entries need to
        /// be Difference instances for the status checks that follow.
        /// </summary>
        public static Difference MergeConflictOperations(DirectoryConflict conflict)
        {
            IList undoOperations = conflict.GetOperationsToUndo();
            IList applyOperations = conflict.GetOperationsToApply();
            if (undoOperations.Count != 1 || applyOperations.Count != 1)
                return null;

            Difference opToUndo = undoOperations[0] as Difference;
            Difference opToApply = applyOperations[0] as Difference;

            return MergeOperations(opToUndo, opToApply);
        }

        /// <summary>
        /// The status pairs are tested in this order and the first match wins. Each branch pairs
        /// one status of the undo operation with one status of the apply operation. For example, a
        /// changed undo with a moved apply matches no branch and gets null.
        /// </summary>
        static Difference MergeOperations(Difference opToUndo, Difference opToApply)
        {

            if (IsMoved(opToUndo) && IsMoved(opToApply))
                return MergeMoveOperations(opToUndo as DiffMoved, opToApply as DiffMoved);

            if (IsChanged(opToApply) && IsMoved(opToUndo))
                return MergeDeleteMoveOperations(opToUndo as DiffMoved, opToApply);

            if (IsDeleted(opToApply) && IsChanged(opToUndo))
                return MergeDeleteChangeOperations(opToUndo, opToApply);

            if (IsMoved(opToApply) && IsDeleted(opToUndo))
                return MergeMoveDeleteOperations(opToUndo, opToApply as DiffMoved);

            if (IsChanged(opToApply) && IsDeleted(opToUndo))
                return MergeChangeDeleteOperations(opToUndo, opToApply);

            // With two content changes, the apply operation already carries the result, so it is
            // returned as it is.
            if (IsChanged(opToApply) && IsChanged(opToUndo))
                return opToApply;

            return null;
        }

        /// <summary>
        /// Two moves of the same item become one move operation. It is built from the undone move's
        /// destination path and parent, then the applied move's destination path and parent,
        /// keeping the applied move's revision info and protection. For example, undoing a move to
        /// /b and applying a move to /c passes /b first and /c second.
        /// </summary>
        static Difference MergeMoveOperations(
            DiffMoved moveToUndo, DiffMoved moveToApply)
        {
            if (!moveToUndo.ItemId.Equals(moveToApply.ItemId))
                return null;

            return MergePathOperations.CreateMoveOperation(
                moveToUndo.DstPath,
                moveToUndo.DstParentItemId,
                moveToApply.DstPath,
                moveToApply.DstParentItemId,
                moveToApply.RevInfo,
                moveToApply.ItemFSProtection);
        }

        /// <summary>
        /// Pairs a move to undo with a change to apply. The change is re-targeted to the
        /// destination path and parent that the undone move gave the item, and it keeps the Changed
        /// status.
        /// </summary>
        static Difference MergeDeleteMoveOperations(
            DiffMoved moveToUndo, Difference delToApply)
        {
            if (!moveToUndo.ItemId.Equals(delToApply.ItemId))
                return null;

            // An xlink change is rebuilt as an xlink change so its Xlink is kept. Any other change
            // becomes a plain DiffChanged carrying the change's revision info and protection.
            DiffXlinkChanged xlinkChangeOp = delToApply as DiffXlinkChanged;

            if (xlinkChangeOp == null)
            {
                return new DiffChanged(
                    delToApply.RevInfo, delToApply.ItemFSProtection,
                    moveToUndo.DstPath, moveToUndo.DstParentItemId,
                    Difference.DiffNodeStatus.Changed);
            }

            return new DiffXlinkChanged(
                xlinkChangeOp.Xlink, xlinkChangeOp.ItemFSProtection,
                moveToUndo.DstPath, moveToUndo.DstParentItemId,
                Difference.DiffNodeStatus.Changed);
        }

        /// <summary>
        /// Pairs a delete to undo with a move to apply. The result takes the applied move's
        /// destination path and parent and carries the Deleted status. A directory delete gives
        /// null.
        /// </summary>
        static Difference MergeMoveDeleteOperations(
            Difference delToUndo, DiffMoved moveToApply)
        {
            if (!delToUndo.ItemId.Equals(moveToApply.ItemId))
                return null;

            if (delToUndo.IsDirectory)
                return null;

            // Here the xlink test is made on the undone delete, so that operation's Xlink and
            // protection go into the result.
            DiffXlinkChanged xlinkChangeOp = delToUndo as DiffXlinkChanged;

            if (xlinkChangeOp == null)
            {
                return new DiffChanged(
                    delToUndo.RevInfo, delToUndo.ItemFSProtection,
                    moveToApply.DstPath, moveToApply.DstParentItemId,
                    Difference.DiffNodeStatus.Deleted);
            }

            return new DiffXlinkChanged(
                xlinkChangeOp.Xlink, xlinkChangeOp.ItemFSProtection,
                moveToApply.DstPath, moveToApply.DstParentItemId,
                Difference.DiffNodeStatus.Deleted);
        }

        /// <summary>
        /// A delete to apply after a changed undo is returned as the result without comparing
        /// either operation's item id.
        /// </summary>
        static Difference MergeDeleteChangeOperations(
            Difference changeToUndo, Difference delToApply)
        {
            return delToApply;
        }

        /// <summary>
        /// Pairs a delete to undo with a change to apply. The result uses the deleted item's path
        /// together with the change's parent id, revision info and protection, and it is marked
        /// Deleted. A different item or a directory gives null.
        /// </summary>
        static Difference MergeChangeDeleteOperations(
            Difference delToUndo, Difference changeToApply)
        {
            if (!delToUndo.ItemId.Equals(changeToApply.ItemId))
                return null;

            if (delToUndo.IsDirectory)
                return null;

            DiffXlinkChanged xlinkChangeOp = changeToApply as DiffXlinkChanged;

            if (xlinkChangeOp == null)
            {
                return new DiffChanged(
                    changeToApply.RevInfo, changeToApply.ItemFSProtection,
                    delToUndo.Path, changeToApply.ParentItemId,
                    Difference.DiffNodeStatus.Deleted);
            }

            return new DiffXlinkChanged(
                xlinkChangeOp.Xlink, xlinkChangeOp.ItemFSProtection,
                delToUndo.Path, changeToApply.ParentItemId,
                Difference.DiffNodeStatus.Deleted);
        }

        static bool IsMoved(Difference diff)
        {
            return diff.Status == Difference.DiffNodeStatus.Moved;
        }

        static bool IsDeleted(Difference diff)
        {
            return diff.Status == Difference.DiffNodeStatus.Deleted;
        }

        static bool IsChanged(Difference diff)
        {
            return diff.Status == Difference.DiffNodeStatus.Changed;
        }
    }
}
