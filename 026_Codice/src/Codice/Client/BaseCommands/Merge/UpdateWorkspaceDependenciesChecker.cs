/*
 * Checks whether merge differences (adds, deletes and moves) can be applied to a workspace tree,
 * and records the operations that could not be applied. InitializeApplication must run before the
 * TryApply methods: it gets an operations checker from the tree handler and builds mPathResolver
 * on top of that checker. FinalizeApplication closes the checker and clears both. Each TryApply
 * resolves its paths through mPathResolver and returns false with a message when a path is
 * missing; on success it replays the change into the checker, so later operations see it.
 * IsSourceUnderDeleted uses the resolver passed to the constructor instead.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    public class UpdateWorkspaceDependenciesChecker : DependenciesChecker
    {
        public UpdateWorkspaceDependenciesChecker(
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

        public override bool IsSourceUnderDeleted(
            DiffMoved move,
            Difference deleted)
        {
            string fullDeletedPath = mOriginalPathResolver.GetDifferencePath(deleted);
            if (fullDeletedPath == null)
                fullDeletedPath = deleted.Path;

            string fullMovedSrcPath = mOriginalPathResolver.GetMovedSrcPath(move);
            if (fullMovedSrcPath == null)
                fullMovedSrcPath = move.SrcPath;

            return MergePathOperations.IsInsidePath(fullMovedSrcPath, fullDeletedPath);
        }

        /// <summary>
        /// Null means nothing was left unapplied since the last InitializeApplication, because the
        /// list is created only when leftovers appear.
        /// </summary>
        internal bool HasNonApplicableOperations()
        {
            return mNotAppliedOperations != null;
        }

        internal List<Difference> GetNotAppliedOperations()
        {
            return mNotAppliedOperations;
        }

        protected override void InitializeApplication()
        {
            mOpChecker = mTreeHandler.GetWorkspaceTreeOperationsChecker(
                mWkInfo, mMount);

            // This resolver reads the checker's tree, so paths reflect operations already applied
            // during this run.
            mPathResolver = MergePathResolverBuilder.BuildPathResolver(
                mMount, mOpChecker);

            // Reset so leftovers from an earlier run aren't reported again.
            mNotAppliedOperations = null;
        }

        protected override void FinalizeApplication()
        {
            // Guards against a checker that was never obtained. Both fields are nulled afterwards,
            // so using a TryApply method before the next InitializeApplication would fail.
            if (mOpChecker != null)
                mOpChecker.Close();

            mOpChecker = null;
            mPathResolver = null;
        }

        protected override bool TryApplyAdd(Difference op, out string error)
        {
            string dstFullPath = mPathResolver.GetDifferencePath(op);
            // Null means the resolver could not place the item, which the message reports as a
            // missing parent.
            if (dstFullPath == null)
            {
                error = "Item cannot be added because its parent cannot be found.";
                LogApplyOperationError(
                    "The add operation for the item {0} cannot be " +
                    "applied." +
                    "Because the parent is missing",
                    op.Path,
                    error);
                return false;
            }

            // Recording the add in the checker lets later operations resolve paths under the new
            // item.
            mOpChecker.Add(
                dstFullPath, op.RevInfo, GetDifferenceXlink(op),
                op.ItemFSProtection);

            error = string.Empty;
            return true;
        }

        protected override bool TryApplyDelete(Difference op, out string error)
        {
            string srcFullPath = mPathResolver.GetDifferencePath(op);
            if (srcFullPath == null)
            {
                error = "Item cannot be deleted because it cannot be found.";
                LogApplyOperationError(
                    "The delete operation for the item {0} cannot be " +
                    "applied." +
                    "Because the item is missing in the tree",
                    op.Path,
                    error);
                return false;
            }

            mOpChecker.Delete(srcFullPath);
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Three checks in order: the source must resolve, the destination parent must resolve, and
        /// the destination must not lie inside the source.
        /// </summary>
        protected override bool TryApplyMove(DiffMoved op, out string error)
        {
            string srcFullPath = mPathResolver.GetMovedSrcPath(op);
            if (srcFullPath == null)
            {
                error = "Item cannot be moved because it cannot be found.";
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. " +
                    "Because the item is missing",
                    op.SrcPath, op.DstPath,
                    error);
                return false;
            }

            string dstFullParentPath = mPathResolver.GetMovedDstPath(op);
            if (dstFullParentPath == null)
            {
                error = "Item cannot be moved because its destination cannot be found.";
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. " +
                    "Because the dst parent is missing",
                    srcFullPath, op.DstPath,
                    error);
                return false;
            }

            // Rejects moving a folder into its own subtree, for example /a into /a/b, as reported
            // by PathHelper.IsParentOf.
            if (PathHelper.IsParentOf(srcFullPath, dstFullParentPath))
            {
                error = "Item cannot be moved because the destination folder is a subfolder of the source folder.";
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. " +
                    "Because destination is contained on source",
                    srcFullPath, dstFullParentPath,
                    error);
                return false;
            }

            mOpChecker.Move(srcFullPath, dstFullParentPath);
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Turns a repository path into a workspace path for log messages by joining it with the
        /// mount and then with the workspace client path. Null or empty input is returned
        /// unchanged.
        /// </summary>
        protected override string GetLogPath(string cmPath)
        {
            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            cmPath = mMount.GetFullCmPath(cmPath);

            return WorkspacePath.GetWorkspacePathFromCmPath(mWkInfo.ClientPath,
                                                            cmPath,
                                                            Path.DirectorySeparatorChar);
        }

        protected override void ApplyAndSortOperations(
            Queue<Difference> operations,
            List<Difference> result)
        {
            // Anything still in the queue after the base routine runs was not applied.
            TryToApplyAndSortOperations(operations, result);

            if (operations.Count == 0)
                return;

            if (mNotAppliedOperations == null)
                mNotAppliedOperations = new List<Difference>();

            foreach (var op in operations)
            {
                // Skips duplicates, so repeated calls within one run add each leftover operation
                // only once.
                if (mNotAppliedOperations.Contains(op))
                    continue;

                mNotAppliedOperations.Add(op);
            }
        }

        WorkspaceInfo mWkInfo;
        MountPointWithPath mMount;
        /// <summary>
        /// Kept apart from mPathResolver because that one is rebuilt over a new checker on every
        /// InitializeApplication.
        /// </summary>
        MergePathResolver mOriginalPathResolver;

        IWorkspaceTreeHandler mTreeHandler;
        IWorkspaceTreeOperationsChecker mOpChecker;

        List<Difference> mNotAppliedOperations;

        MergePathResolver mPathResolver;
    }
}
