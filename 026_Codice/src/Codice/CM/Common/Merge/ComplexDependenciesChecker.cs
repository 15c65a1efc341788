/*
 * Reorders merge operations so that they can be applied one at a time. Moves in a cycle, and moves
 * into an added folder that takes the source's place, are split in two through a temporary name.
 * Directory deletes that still hold a move source are held back, and are first renamed away if
 * something else takes their name. The static entry point builds an instance, runs three passes in
 * a fixed order, and then queues deleted files, moves, deleted directories and adds, with
 * held-back deletes returned separately. The passes change the caller's own lists and keep the
 * operations cache in step through AddMove and UpdateMoveWithTmps.
 */
namespace Codice.CM.Common.Merge
{
    using System.Collections.Generic;

    public class ComplexDependenciesChecker
    {
        /// <summary>
        /// ContainMovesInsideDelete asks this only about moves whose source path is under the
        /// deleted directory but whose source parent is not that directory itself; returning true
        /// holds the delete back.
        /// </summary>
        public interface IDeletedSourceChecker
        {
            bool IsSourceUnderDeleted(DiffMoved move, Difference deleted);
        }

        /// <summary>
        /// A GUID in "N" format has 32 hex digits; taking 8 of them gives a mark of ".tmp-"
        /// followed by eight hex characters.
        /// </summary>
        const int GUID_DIGITS_FOR_TMP_MARK = 8;

        public static Dependencies.DependenciesOperations ProcessComplexDependencies(
            List<DiffChanged> added,
            List<DiffChanged> deleted,
            List<DiffMoved> moved,
            IDeletedSourceChecker deletedSourceChecker)
        {
            ComplexDependenciesChecker complexDepsChecker = new ComplexDependenciesChecker(
                added, deleted, moved, deletedSourceChecker);

            complexDepsChecker.ProcessComplexDependencies();

            return complexDepsChecker.GetDependenciesOperations();
        }

        private ComplexDependenciesChecker(
            List<DiffChanged> added,
            List<DiffChanged> deleted,
            List<DiffMoved> moved,
            IDeletedSourceChecker deletedSourceChecker)
        {
            // The cache is built from the added and moved lists only; deletes are always read from
            // mDeleted directly.
            mOpsCache = new Dependencies.OperationsCache(added, moved);
            mAdded = added;
            mDeleted = deleted;
            mMoved = moved;
            mDelayedDeleted = new List<DiffChanged>();
            mDeletedSourceChecker = deletedSourceChecker;
        }

        /// <summary>
        /// Held-back deletes go to DelayedOperations rather than the queue. The queue order is file
        /// deletes, then every move (including the temporary moves and overwrite moves added by the
        /// passes), then directory deletes, then adds.
        /// </summary>
        Dependencies.DependenciesOperations GetDependenciesOperations()
        {
            Dependencies.DependenciesOperations depsOperations = new Dependencies.DependenciesOperations();

            foreach (DiffChanged delayedDelete in mDelayedDeleted)
                depsOperations.DelayedOperations.Add(delayedDelete);

            foreach (DiffChanged delFile in mDeleted)
            {
                if (delFile.IsDirectory)
                    continue;

                depsOperations.Operations.Enqueue(delFile);
            }

            foreach (DiffMoved move in mMoved)
                depsOperations.Operations.Enqueue(move);

            foreach (DiffChanged delDir in mDeleted)
            {
                if (!delDir.IsDirectory)
                    continue;

                depsOperations.Operations.Enqueue(delDir);
            }

            foreach (DiffChanged add in mAdded)
                depsOperations.Operations.Enqueue(add);

            return depsOperations;
        }

        void ProcessComplexDependencies()
        {
            // The source-deleted pass runs last, so the overwrite moves it appends to mMoved are
            // never examined by the two move-splitting passes.
            ProcessCycleDependencies();

            ProcessMoveIntoFolderWithSameNameDependencies();

            ProcessMoveSourceDeletedDependencies();
        }

        void ProcessCycleDependencies()
        {
            List<DiffMoved> detectedCycleMoves = new List<DiffMoved>();

            // The loop walks backwards, so inserting a temporary move at index i shifts only
            // entries already visited, and index i-1 is still the next unvisited move.
            for (int i = mMoved.Count - 1; i >= 0; i--)
            {
                DiffMoved srcMove = mMoved[i];

                if (!CheckMoveCycle(srcMove, detectedCycleMoves))
                    continue;

                ReplaceMoveWithTmpMoves(srcMove, i);
            }
        }

        /// <summary>
        /// Follows the move whose source is this move's destination, then that move's destination,
        /// and so on. If the chain comes back to srcMove, there is a cycle; if it reaches null,
        /// there is none. For A→B and B→A, starting at A→B finds B→A, then finds A→B again, so it
        /// is a cycle. Every move on the cycle is recorded so that later iterations skip it, and
        /// only one move per cycle is split.
        /// </summary>
        bool CheckMoveCycle(DiffMoved srcMove, List<DiffMoved> detectedCycleMoves)
        {
            if (detectedCycleMoves.Contains(srcMove))
                return false;

            List<DiffMoved> detectedCycleMovesCurrent = new List<DiffMoved>();

            DiffMoved destinationParentMove = mOpsCache.
                GetMoveBySource(srcMove.DstParentItemId, srcMove.DstPath);

            // A move whose destination key matches its own source key is not treated as a cycle.
            if (destinationParentMove == srcMove)
                return false;

            detectedCycleMovesCurrent.Add(destinationParentMove);

            while (destinationParentMove != null && srcMove != destinationParentMove)
            {
                destinationParentMove = mOpsCache.
                    GetMoveBySource(destinationParentMove.DstParentItemId, destinationParentMove.DstPath);

                detectedCycleMovesCurrent.Add(destinationParentMove);
            }

            // The chain ended without returning to srcMove, so nothing is recorded in
            // detectedCycleMoves.
            if (destinationParentMove == null)
                return false;

            detectedCycleMoves.AddRange(detectedCycleMovesCurrent);

            return true;
        }

        void ProcessMoveIntoFolderWithSameNameDependencies()
        {
            for (int i = mMoved.Count - 1; i >= 0; i--)
            {
                DiffMoved move = mMoved[i];

                if (!IsMoveIntoAddedFolderWithSameName(move))
                    continue;

                ReplaceMoveWithTmpMoves(move, i);
            }
        }

        /// <summary>
        /// Looks for a directory added at the move's source location, under the same parent and
        /// path, whose subtree holds the move's destination. For example, /a is moved to /a/a while
        /// a new folder /a is added.
        /// </summary>
        bool IsMoveIntoAddedFolderWithSameName(DiffMoved move)
        {
            Difference add = mOpsCache.GetAdded(move.SrcParentItemId, move.SrcPath);

            if (add == null || !add.IsDirectory)
                return false;

            return IsMoveDstInsideAdd(move, add);
        }

        /// <summary>
        /// First checks the destination's direct parent. It then walks up ParentItemId from the
        /// move itself, through added items only, and stops at false as soon as a parent is not in
        /// the added cache.
        /// </summary>
        bool IsMoveDstInsideAdd(DiffMoved move, Difference add)
        {
            if (move.DstParentItemId.Equals(add.ItemId))
                return true;

            Difference moveIter = move;

            while (moveIter != null)
            {
                if (moveIter.ParentItemId.Equals(add.ItemId))
                    return true;

                moveIter = mOpsCache.GetAdded(moveIter.ParentItemId);
            }

            return false;
        }

        /// <summary>
        /// Each deleted directory that still contains a move source is taken out of mDeleted. If
        /// nothing else takes its name, it is held back as it is; otherwise it is renamed to a
        /// temporary path and that path is deleted later.
        /// </summary>
        void ProcessMoveSourceDeletedDependencies()
        {
            // With no moves, no directory can contain a move source.
            if (mMoved.Count == 0)
                return;

            for (int i = mDeleted.Count - 1; i >= 0; i--)
            {
                DiffChanged del = mDeleted[i];

                if (!del.IsDirectory)
                    continue;

                if (!ContainMovesInsideDelete(del))
                    continue;

                // Because the loop walks backwards, RemoveAt never shifts an entry that has not
                // been visited yet.
                mDeleted.RemoveAt(i);

                if (!HasOverwritenWithSameName(del))
                {
                    mDelayedDeleted.Add(del);
                    continue;
                }

                ReplaceDeleteWithDelayedRenamedDelete(del);
            }

            // Entries were collected backwards, so reversing puts the held-back deletes back in
            // their original relative order.
            mDelayedDeleted.Reverse();
        }

        void ReplaceDeleteWithDelayedRenamedDelete(Difference del)
        {
            // For example, /docs becomes /docs.tmp- followed by eight hex digits, in the same
            // parent directory.
            string overwritenTmpPath = GetPathMarkedAsTmp(del.Path, GetTmpMark());

            DiffChanged delayedDelete = new DiffChanged(
                del.RevInfo,
                del.ItemFSProtection,
                overwritenTmpPath,
                del.ParentItemId,
                del.Status,
                del.Base,
                del.BaseItemFSProtection);

            DiffMoved overwriteMove = MergePathOperations.CreateMoveOperation(
                del.Path,
                del.ParentItemId,
                delayedDelete.Path,
                delayedDelete.ParentItemId,
                del.RevInfo,
                del.ItemFSProtection);

            // The overwrite move goes to the end of mMoved, so in the final queue the rename
            // happens with the other moves, before any add reuses the name.
            mMoved.Add(overwriteMove);

            mDelayedDeleted.Add(delayedDelete);

            mOpsCache.AddMove(overwriteMove);
        }

        /// <summary>
        /// A move counts at once when its source parent is the deleted directory. Deeper sources
        /// must also be inside the directory's path, compared in its slash-terminated form, and
        /// pass mDeletedSourceChecker.
        /// </summary>
        bool ContainMovesInsideDelete(Difference del)
        {
            string delPathWithSlash = MergePathOperations.GetPathWithSlash(del.Path);

            foreach (DiffMoved move in mMoved)
            {
                if (move.SrcParentItemId.Equals(del.ItemId))
                    return true;

                if (!MergePathOperations.IsInsidePath(move.SrcPath, delPathWithSlash))
                    continue;

                if (mDeletedSourceChecker.IsSourceUnderDeleted(move, del))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The name counts as reused when a move ends at the same parent and path, or when an item
        /// is added there.
        /// </summary>
        bool HasOverwritenWithSameName(Difference del)
        {
            if (mOpsCache.GetMoveByDestination(del.ParentItemId, del.Path) != null)
                return true;

            if (mOpsCache.GetAdded(del.ParentItemId, del.Path) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Both moves share one mark, so the second move starts exactly where the first one left
        /// the item. The temporary name stays under the source parent: /a→/b becomes
        /// /a→/a.tmp-xxxxxxxx and then /a.tmp-xxxxxxxx→/b.
        /// </summary>
        void ReplaceMoveWithTmpMoves(DiffMoved move, int moveIndex)
        {
            string tmpMark = GetTmpMark();

            DiffMoved srcTmpMoved = MergePathOperations.CreateMoveOperation(
                move.SrcPath,
                move.SrcParentItemId,
                GetPathMarkedAsTmp(move.SrcPath, tmpMark),
                move.SrcParentItemId,
                move.RevInfo,
                move.ItemFSProtection);

            DiffMoved tmpDstMove = MergePathOperations.CreateMoveOperation(
                GetPathMarkedAsTmp(move.SrcPath, tmpMark),
                move.SrcParentItemId,
                move.DstPath,
                move.DstParentItemId,
                move.RevInfo,
                move.ItemFSProtection);

            // Inserting srcTmpMoved at the same index pushes tmpDstMove one place later. The list
            // then holds src→tmp before tmp→dst.
            mMoved[moveIndex] = tmpDstMove;
            mMoved.Insert(moveIndex, srcTmpMoved);

            // Later lookups in the same pass, such as GetMoveBySource in CheckMoveCycle, then find
            // the two temporary moves instead of the replaced move.
            mOpsCache.UpdateMoveWithTmps(move, srcTmpMoved, tmpDstMove);
        }

        string GetTmpMark()
        {
            // Each call makes a new GUID, so two splits in one run get different marks.
            return ".tmp-" + System.Guid.NewGuid().ToString("N").Substring(0, GUID_DIGITS_FOR_TMP_MARK);
        }
        string GetPathMarkedAsTmp(string path, string tmpMark)
        {
            return path + tmpMark;
        }

        Dependencies.OperationsCache mOpsCache;

        List<DiffChanged> mAdded;
        List<DiffMoved> mMoved;
        List<DiffChanged> mDeleted;
        /// <summary>
        /// Directory deletes, whether original or renamed to a temporary path, that are returned as
        /// delayed operations instead of being queued.
        /// </summary>
        List<DiffChanged> mDelayedDeleted;

        ComplexDependenciesChecker.IDeletedSourceChecker mDeletedSourceChecker;
    }
}
