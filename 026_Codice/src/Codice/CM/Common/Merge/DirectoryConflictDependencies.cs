/*
 * Works out which extra parent-directory adds and moves must go along with a set of operations to
 * apply and to undo. GetConflictDependencies first takes out of the caller's moveDependencies list
 * the moves whose source lies under a directory whose add is being undone. It then queues, in this
 * order, the apply operations, the undo deletes and moves rewritten in apply form, and those taken
 * moves. FillDependencies drains that queue, finds each operation's missing parent add and queues
 * it too, so the chain of ancestors is followed upward. The caller's addDependencies,
 * moveDependencies and sharedAddDependencies are changed in place along the way.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// Result of the search: parent adds that must be applied, and moves taken out of the caller's
    /// move list.
    /// </summary>
    class DirectoryConflictDependencies
    {
        /// <summary>
        /// True only when neither list has any entry.
        /// </summary>
        internal bool IsEmpty()
        {
            return Added.Count == 0 && Moved.Count == 0;
        }

        /// <summary>
        /// Filled in the order the parents are found, then reversed at the end of FillDependencies.
        /// Example: an item under B, where B lies under A, finds B first and then A. The list [B,
        /// A] becomes [A, B], so A is added before B.
        /// </summary>
        internal List<DiffChanged> Added = new List<DiffChanged>();
        /// <summary>
        /// Moves whose source sits under a directory whose add is being undone.
        /// </summary>
        internal List<DiffMoved> Moved = new List<DiffMoved>();
    }

    static class DirectoryConflictDependenciesFinder
    {
        internal static DirectoryConflictDependencies GetConflictDependencies(
            List<Difference> opsToApply,
            List<Difference> opsToUndo,
            List<DiffChanged> addDependencies,
            List<DiffMoved> moveDependencies,
            Dictionary<object, Difference> sharedAddDependencies,
            IItemLoadedChecker loadedChecker,
            IItemUnderFolderChecker underFolderChecker)
        {
            DirectoryConflictDependencies result = new DirectoryConflictDependencies();

            // This runs before the queue is built because these moves are queued as candidates
            // themselves. It may return null when there are no undo operations or no move
            // dependencies.
            List<DiffMoved> undoOperationsDependencies = GetUndoOperationsDependencies(
                opsToUndo, moveDependencies, underFolderChecker);
            if (undoOperationsDependencies != null && undoOperationsDependencies.Count > 0)
                result.Moved.AddRange(undoOperationsDependencies);

            Queue<Difference> operationsToSearchDependencies = GetOperationsToSearchDependencies(
                opsToApply, opsToUndo, undoOperationsDependencies);

            FillDependencies(
                operationsToSearchDependencies, addDependencies, sharedAddDependencies,
                result, loadedChecker);
            return result;
        }

        /// <summary>
        /// Only undone adds of directories are looked at. Every matching move goes from
        /// moveDependencies into the result. The result builds up across all such adds.
        /// </summary>
        static List<DiffMoved> GetUndoOperationsDependencies(
            List<Difference> opsToUndo,
            List<DiffMoved> moveDependencies,
            IItemUnderFolderChecker underFolderChecker)
        {
            if (opsToUndo == null || opsToUndo.Count == 0)
                return null;

            if (moveDependencies == null || moveDependencies.Count == 0)
                return null;

            List<DiffMoved> result = new List<DiffMoved>();

            foreach (Difference op in opsToUndo)
            {
                if (!(op.Status == Difference.DiffNodeStatus.Added))
                    continue;

                if (!op.IsDirectory)
                    continue;

                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = moveDependencies.Count - 1; i >= 0; i--)
                {
                    DiffMoved moveDependency = moveDependencies[i];

                    if (!IsMoveSrcUnderFolder(moveDependency, op.ItemId, underFolderChecker))
                        continue;

                    result.Add(moveDependency);
                    moveDependencies.RemoveAt(i);
                }

                // Runs over everything collected so far, not only the moves matched for this add.
                FilterMovesUnderMoveOnDependencies(op, result, moveDependencies, underFolderChecker);
            }

            return result;
        }

        /// <summary>
        /// Queue order is apply operations, then converted undo operations, then the moves that
        /// were taken out.
        /// </summary>
        static Queue<Difference> GetOperationsToSearchDependencies(
            List<Difference> opsToApply,
            List<Difference> opsToUndo,
            List<DiffMoved> movesToApply)
        {
            Queue<Difference> result = new Queue<Difference>();

            if (opsToApply != null && opsToApply.Count > 0)
                QueueCandidates(opsToApply, result);

            if (opsToUndo != null && opsToUndo.Count > 0)
                QueueCandidatesToUndo(opsToUndo, result);

            if (movesToApply != null && movesToApply.Count > 0)
                QueueCandidates(movesToApply, result);
            return result;
        }

        /// <summary>
        /// Breadth-first walk. Each parent found is enqueued, so its own parent is looked for next.
        /// The Contains check skips parents already recorded, which also keeps the loop from
        /// visiting the same parent again.
        /// </summary>
        static void FillDependencies(
            Queue<Difference> candiates,
            List<DiffChanged> addDependencies,
            Dictionary<object, Difference> sharedAddDependencies,
            DirectoryConflictDependencies dependencies,
            IItemLoadedChecker loadedChecker)
        {
            while (candiates.Count > 0)
            {
                Difference op = candiates.Dequeue();

                // Changed and Deleted operations are skipped. Added, Moved and the None status
                // given to converted undo deletes are checked.
                if (!NeedCheckDependencies(op))
                    continue;

                DiffChanged missingParent = (DiffChanged)GetMissingParent(
                    op, sharedAddDependencies, addDependencies, loadedChecker);
                if (missingParent == null)
                    continue;

                if (dependencies.Added.Contains(missingParent))
                    continue;

                dependencies.Added.Add(missingParent);

                candiates.Enqueue(missingParent);
            }

            dependencies.Added.Reverse();
        }

        static bool NeedCheckDependencies(Difference op)
        {
            return op.Status != Difference.DiffNodeStatus.Changed
                && op.Status != Difference.DiffNodeStatus.Deleted;
        }

        /// <summary>
        /// Looks first in addDependencies for an add whose ItemId equals the operation's
        /// ParentItemId. Failing that, it looks in the shared dictionary, and there the parent
        /// counts as missing only if it is not already loaded at the operation's parent path.
        /// Returns null when neither source has the parent.
        /// </summary>
        static Difference GetMissingParent(
            Difference op,
            Dictionary<object, Difference> sharedAddDependencies,
            List<DiffChanged> addDependencies,
            IItemLoadedChecker loadedChecker)
        {
            for (int i = addDependencies.Count - 1; i >= 0; i--)
            {
                Difference addDependency = addDependencies[i];

                if (!op.ParentItemId.Equals(addDependency.ItemId))
                    continue;

                // The entry is taken out of the list, so it is kept in the dictionary where later
                // operations with the same parent can still find it.
                sharedAddDependencies[op.ParentItemId] = addDependency;
                addDependencies.RemoveAt(i);
                return addDependency;
            }

            Difference parentToAdd;
            if (sharedAddDependencies.TryGetValue(op.ParentItemId, out parentToAdd))
            {
                // A parent that is already loaded in the workspace needs no add.
                if (loadedChecker.IsItemLoaded(MergePathOperations.GetParent(op.Path), op.ParentItemId))
                    return null;
                return parentToAdd;
            }

            return null;
        }

        /// <summary>
        /// A direct parent match answers at once. Otherwise the checker is asked about the source's
        /// parent path and parent id.
        /// </summary>
        static bool IsMoveSrcUnderFolder(
            DiffMoved mv, object folderId,
            IItemUnderFolderChecker underFolderChecker)
        {
            if (mv.SrcParentItemId.Equals(folderId))
                return true;

            return underFolderChecker.IsItemUnderFolder(
                MergePathOperations.GetParent(mv.SrcPath),
                mv.SrcParentItemId, folderId);
        }

        /// <summary>
        /// Needs at least two collected moves. A move whose source lies under another collected
        /// directory move goes back to movesToApply, which is the caller's moveDependencies list.
        /// </summary>
        static void FilterMovesUnderMoveOnDependencies(
            Difference add, List<DiffMoved> dependencies, List<DiffMoved> movesToApply,
            IItemUnderFolderChecker underFolderChecker)
        {
            if (dependencies == null || dependencies.Count <= 1)
                return;

            for (int i = dependencies.Count - 1; i >= 0; i--)
            {
                DiffMoved mv = dependencies[i];

                if (!IsMoveUnderMoveDependency(mv, add, dependencies, underFolderChecker))
                    continue;

                dependencies.RemoveAt(i);
                movesToApply.Add(mv);
            }
        }

        static bool IsMoveUnderMoveDependency(
            DiffMoved mv, Difference add, List<DiffMoved> dependencies,
            IItemUnderFolderChecker underFolderChecker)
        {
            // A move whose source parent is the undone directory itself always stays a dependency.
            if (mv.SrcParentItemId.Equals(add.ItemId))
                return false;

            if (!(dependencies.Count > 1))
                return false;

            foreach (DiffMoved dependency in dependencies)
            {
                // Reference comparison, so a move is never tested against itself.
                if (dependency == mv)
                    continue;

                // Only a directory move can have another move's source under it.
                if (!dependency.IsDirectory)
                    continue;

                if (IsMoveSrcUnderFolder(mv, dependency.ItemId, underFolderChecker))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The generic parameter lets a List&lt;DiffMoved&gt; be queued as Difference without
        /// converting the list.
        /// </summary>
        static void QueueCandidates<T>(List<T> ops, Queue<Difference> candidates)
            where T : Difference
        {
            foreach (T op in ops)
                candidates.Enqueue(op);
        }

        /// <summary>
        /// Only deletes and moves are queued. Undo operations with any other status, undone adds
        /// among them, are dropped here.
        /// </summary>
        static void QueueCandidatesToUndo(List<Difference> opsToUndo, Queue<Difference> candidates)
        {
            foreach (Difference op in opsToUndo)
            {
                if (op.Status == Difference.DiffNodeStatus.Deleted)
                {
                    candidates.Enqueue(ConvertDeleteToUndoIntoApplyForm(op));
                    continue;
                }

                if (op.Status != Difference.DiffNodeStatus.Moved)
                    continue;

                candidates.Enqueue(ConvertMoveToUndoInToApplyForm(op as DiffMoved));
            }
        }

        /// <summary>
        /// The undone delete is shown as a DiffChanged at the same path and parent with status
        /// None. NeedCheckDependencies lets that status through, so its parent is still looked for.
        /// </summary>
        static Difference ConvertDeleteToUndoIntoApplyForm(
            Difference delete)
        {
            return new DiffChanged(
                delete.RevInfo,
                delete.ItemFSProtection,
                delete.Path,
                delete.ParentItemId,
                Difference.DiffNodeStatus.None);
        }

        /// <summary>
        /// Swaps source and destination revision info, paths and parent ids, so the undone move
        /// reads as a move back to its original place.
        /// </summary>
        static DiffMoved ConvertMoveToUndoInToApplyForm(
            DiffMoved moveToUndo)
        {
            return new DiffMoved(
                moveToUndo.DstRevInfo, moveToUndo.SrcRevInfo,
                moveToUndo.ItemFSProtection, moveToUndo.DstPath,
                moveToUndo.DstParentItemId, moveToUndo.SrcPath,
                moveToUndo.SrcParentItemId);
        }
    }
}
