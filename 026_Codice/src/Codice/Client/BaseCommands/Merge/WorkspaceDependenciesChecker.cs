/*
 * Decides whether merge operations can be applied to the workspace tree, and in what order, by
 * replaying each add, delete and move on a workspace tree operations checker instead of on disk.
 * InitializeApplication builds that checker, a transformer rules checker and a path resolver bound
 * to the checker, so paths resolve against the tree as already changed by replayed operations;
 * FinalizeApplication closes and drops them. Operations that fail are retried in later passes,
 * first unchanged and then under a free name, and any that never apply end in an exception. The
 * resolver given to the constructor is kept apart and used only to compare move sources with
 * deletes.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using log4net;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Merge.ApplyMergeOperations;
using Codice.CM.SEIDInfo;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Common.EventTracking;
using Codice.Utils;

#endregion

namespace Codice.Client.BaseCommands.Merge
{
    public class WorkspaceDependenciesChecker : DependenciesChecker
    {
        public WorkspaceDependenciesChecker(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergePathResolver pathResolver,
            IWorkspaceTreeHandler treeHandler)
        {
            mWkInfo = wkInfo;
            mMount = mount;
            mOriginalPathResolver = pathResolver;
            mTreeHandler = treeHandler;
        }

        /// <summary>
        /// Uses the constructor's resolver, so the answer does not depend on operations replayed so
        /// far, and falls back to each diff's own path when it resolves nothing. True when the
        /// move's source lies inside the deleted path.
        /// </summary>
        public override bool IsSourceUnderDeleted(DiffMoved move, Difference deleted)
        {
            string deletedCmPath = mOriginalPathResolver.GetDifferencePath(deleted);

            if (deletedCmPath == null)
            {
                deletedCmPath = deleted.Path;
            }

            string moveSrcCmPath = mOriginalPathResolver.GetMovedSrcPath(move);

            if (moveSrcCmPath == null)
            {
                moveSrcCmPath = move.SrcPath;
            }

            return MergePathOperations.IsInsidePath(moveSrcCmPath, deletedCmPath);
        }

        /// <summary>
        /// Must run before any TryApply method, as all of them use the three objects built here;
        /// the resolver is built over the new checker.
        /// </summary>
        protected override void InitializeApplication()
        {
            mOpChecker = mTreeHandler.GetWorkspaceTreeOperationsChecker(mWkInfo, mMount);
            mRulesChecker = new TransformerRulesChecker(
                mMount, mTreeHandler.GetTransformerRules(mWkInfo));
            mPathResolver = MergePathResolverBuilder.BuildPathResolver(
                mMount, mOpChecker);
        }

        /// <summary>
        /// Works even when no checker was built; afterwards the TryApply methods cannot run until
        /// InitializeApplication is called again.
        /// </summary>
        protected override void FinalizeApplication()
        {
            if (mOpChecker != null)
                mOpChecker.Close();

            mOpChecker = null;
            mRulesChecker = null;
            mPathResolver = null;
        }

        protected override bool TryApplyAdd(Difference op, out string error)
        {
            // Null means the parent was not found in the replayed tree; the add is then only
            // logged and reported as failed. Otherwise the rule restriction is checked before the
            // add is recorded.
            string cmPath = mPathResolver.GetDifferencePath(op);

            if (cmPath == null)
            {
                LogApplyOperationError(
                    "The add operation for the item {0} cannot be applied." +
                    "Because the parent is missing", op.Path, null);
                error = "Item cannot be added because its parent cannot be found.";
                return false;
            }

            mRulesChecker.CheckAddRestriction(cmPath);
            mOpChecker.Add(cmPath, op.RevInfo, GetDifferenceXlink(op), op.ItemFSProtection);

            error = string.Empty;
            return true;
        }

        protected override bool TryApplyDelete(Difference op, out string error)
        {
            // Null means the item is not in the replayed tree, so nothing is recorded and the
            // delete is reported as failed.
            string cmPath = mPathResolver.GetDifferencePath(op);

            if (cmPath == null)
            {
                LogApplyOperationError(
                    "The delete operation for the item {0} cannot be applied." +
                    "Because the item is missing in the tree", op.Path, null);
                error = "Item cannot be deleted because it cannot be found.";
                return false;
            }

            mRulesChecker.CheckDeleteRestriction(cmPath);
            mOpChecker.Delete(cmPath);

            error = string.Empty;
            return true;
        }

        protected override bool TryApplyMove(DiffMoved op, out string error)
        {
            string currentSrcCmPath = mPathResolver.GetMovedSrcPath(op);
            if (currentSrcCmPath == null)
            {
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. Because the item is missing",
                    op.SrcPath, op.DstPath, null);
                error = "Item cannot be moved because it cannot be found.";
                return false;
            }

            string currentDstCmPath = mPathResolver.GetMovedDstPath(op);
            if (currentDstCmPath == null)
            {
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. Because the dst parent is missing",
                    currentSrcCmPath, op.DstPath, null);
                error = "Item cannot be moved because its destination cannot be found.";
                return false;
            }

            // Rejects a move into the item's own subtree; for example, moving /a to /a/b fails
            // here.
            if (PathHelper.IsParentOf(currentSrcCmPath, currentDstCmPath))
            {
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. Because destination is contained on source",
                    currentSrcCmPath, currentDstCmPath, null);
                error = "Item cannot be moved because the destination folder is a subfolder of the source folder.";
                return false;
            }

            mRulesChecker.CheckMoveRestriction(currentSrcCmPath, currentDstCmPath, op.ItemId);
            // The move is recorded in both the operations checker and the rules checker, so later
            // operations are checked against the moved paths.
            mOpChecker.Move(currentSrcCmPath, currentDstCmPath);
            mRulesChecker.ApplyMove(currentSrcCmPath, currentDstCmPath);

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Turns a repository path into a full workspace path for log messages; null or empty input
        /// is returned unchanged.
        /// </summary>
        protected override string GetLogPath(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            cmPath = mMount.GetFullCmPath(cmPath);
            return WorkspacePath.GetWorkspacePathFromCmPath(
                mWkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Runs up to two passes: the base pass, then a pass that retries what is left under free
        /// names. Whatever still remains has its rule restrictions checked before the error listing
        /// those operations is thrown.
        /// </summary>
        protected override void ApplyAndSortOperations(
            Queue<Difference> operations,
            List<Difference> result)
        {
            TryToApplyAndSortOperations(operations, result);
            if (operations.Count > 0)
                TryToProtectAndSortOperations(operations, result);
            if (operations.Count == 0)
                return;

            CheckRulesRestrictions(operations);

            throw BuildOperationsCannotBeAppliedError(operations);
        }

        /// <summary>
        /// Round-robin retry: an operation that fails goes to the back of the queue. retriedTimes
        /// counts failures since the last success, so the loop ends when the queue is empty or a
        /// whole pass succeeds at nothing. Example: with A, B, C, A fails (1), B succeeds (0, queue
        /// C, A), C fails (1), A fails (2, equal to the count) and the loop stops. The result gets
        /// the original operation, not the renamed copy.
        /// </summary>
        void TryToProtectAndSortOperations(
            Queue<Difference> operations,
            List<Difference> result)
        {
            int retriedTimes = 0;
            while (operations.Count > 0 &&
                   retriedTimes < operations.Count)
            {
                string dummy;
                Difference operation = operations.Dequeue();

                Difference opToTry = operation;
                if (opToTry.Status == Difference.DiffNodeStatus.Added ||
                    opToTry.Status == Difference.DiffNodeStatus.Moved)
                {
                    opToTry = TryToRenameIfNeeded(opToTry);
                }

                if (ApplyOperation(opToTry, out dummy))
                {
                    retriedTimes = 0;
                    result.Add(operation);
                    continue;
                }

                retriedTimes++;
                operations.Enqueue(operation);
            }
        }

        /// <summary>
        /// Does nothing when there are no rules, and skips any operation whose path cannot be
        /// resolved; a move is checked with its resolved source and its resolved path as
        /// destination.
        /// </summary>
        void CheckRulesRestrictions(Queue<Difference> operations)
        {
            if (mRulesChecker.IsEmpty)
                return;

            foreach (Difference operation in operations)
            {
                string cmPath = mPathResolver.GetDifferencePath(operation);
                if (string.IsNullOrEmpty(cmPath))
                {
                    continue;
                }

                switch (operation.Status)
                {
                    case Difference.DiffNodeStatus.Added:
                        mRulesChecker.CheckAddRestriction(cmPath);
                        break;
                    case Difference.DiffNodeStatus.Deleted:
                        mRulesChecker.CheckDeleteRestriction(cmPath);
                        break;
                    case Difference.DiffNodeStatus.Moved:
                        string moveSrcCmPath = mPathResolver.GetMovedSrcPath((DiffMoved)operation);
                        if (string.IsNullOrEmpty(moveSrcCmPath))
                        {
                            continue;
                        }

                        mRulesChecker.CheckMoveRestriction(
                            moveSrcCmPath, cmPath, operation.ItemId);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new diff only when the path changed: an add keeps its Added status with the
        /// new path, and a move keeps its source and gets the new destination. Any other status
        /// comes back unchanged.
        /// </summary>
        Difference TryToRenameIfNeeded(Difference diff)
        {
            string cmPath = TryToFixPathInUse(diff);

            if (cmPath == diff.Path)
                return diff;

            if (diff.Status == Difference.DiffNodeStatus.Added)
            {
                return new DiffChanged(
                    diff.RevInfo,
                    diff.ItemFSProtection,
                    cmPath,
                    diff.ParentItemId,
                    diff.Status);
            }

            if (diff.Status == Difference.DiffNodeStatus.Moved)
            {
                DiffMoved diffMoved = (DiffMoved)diff;

                return new DiffMoved(
                    diffMoved.SrcRevInfo,
                    diffMoved.DstRevInfo,
                    diffMoved.ItemFSProtection,
                    diffMoved.SrcPath,
                    diffMoved.SrcParentItemId,
                    cmPath,
                    diffMoved.DstParentItemId);
            }

            return diff;
        }

        /// <summary>
        /// Picks a free name against the replayed tree through mOpChecker. Returning diff.Path
        /// makes the caller keep the diff unchanged.
        /// </summary>
        string TryToFixPathInUse(Difference diff) 
        {
            string currentCmPath = mPathResolver.GetDifferencePath(diff);

            if (currentCmPath == null)
                return diff.Path;

            string notUsedCmpath = ConflictPath.GetNotUsedPath(currentCmPath, mOpChecker);
            if (notUsedCmpath == currentCmPath)
            {
                // unexpected case, the operation failed because of something else different than 
                // a path in use, just return it to throw an informative exception
                return diff.Path;
            }

            return notUsedCmpath;
        }

        MountPointWithPath mMount;
        WorkspaceInfo mWkInfo;
        MergePathResolver mOriginalPathResolver;
        IWorkspaceTreeHandler mTreeHandler;
        /// <summary>
        /// This checker, the rules checker and mPathResolver are set only between
        /// InitializeApplication and FinalizeApplication; the fields above are fixed at
        /// construction.
        /// </summary>
        IWorkspaceTreeOperationsChecker mOpChecker;
        TransformerRulesChecker mRulesChecker;
        MergePathResolver mPathResolver;
    }
}
