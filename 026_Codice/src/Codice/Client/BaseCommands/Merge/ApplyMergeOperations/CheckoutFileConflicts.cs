/*
 * Checks out the workspace file of each file conflict before it is merged, unless it is already
 * checked out or the destination is to be kept. When a checkout happens, or the file turns out to
 * be checked out already, the conflict's destination revision info is replaced with the
 * workspace's checked-out revision, so later merge steps use the local state. Checkout failures
 * are rethrown, and lock errors are turned into dedicated merge-from-head errors when the merge
 * source is the head of the workspace's own branch.
 */
using System;
using System.Collections.Generic;
using Codice.Client.Commands;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

using Codice.Client.Common;
using Codice.Client.Commands.Tree;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class CheckoutFileConflicts
    {
        internal static void Checkout(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            List<FileConflict> fileConflicts,
            MergeResolutionOptions resolutionOptions,
            OperationsApplierPath operationsApplierPath,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler,
            IItemHandler itemHandler)
        {
            // Conflicts whose source isn't loaded in the workspace are skipped without notice
            // here.
            foreach (FileConflict fileConflict in fileConflicts)
            {
                string path = operationsApplierPath.GetDiffWkPath(fileConflict.Src);

                if (string.IsNullOrEmpty(path))
                    continue;

                CheckoutDestinationIfNeeded(wkInfo,
                    mount, mergeSource, fileConflict, path, resolutionOptions, opHandler, treeHandler, itemHandler);
            }
        }

        internal static void CheckoutDestinationIfNeeded(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            FileConflict fileConflict,
            string path,
            MergeResolutionOptions resolutionOptions,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler,
            IItemHandler itemHandler)
        {
            if (!HasToCheckout(wkInfo, fileConflict, path, resolutionOptions, treeHandler))
                return;

            CheckoutDestination(wkInfo,
                mount, mergeSource, fileConflict, path, itemHandler, treeHandler, opHandler);
        }

        /// <summary>
        /// Returns false when the destination revision is already checked out, when the destination
        /// is kept, or when the workspace tree already shows the path as checked out. It returns
        /// true when the tree has no changed node for the path.
        /// </summary>
        static bool HasToCheckout(
            WorkspaceInfo wkInfo, FileConflict fileConflict, string path,
            MergeResolutionOptions resolutionOptions, IWorkspaceTreeHandler treeHandler)
        {
            if (fileConflict.DstDiff != null &&
                fileConflict.DstDiff.RevInfo.CheckedOut)
            {
                return false;
            }

            if (resolutionOptions.GetMergeContributorType(fileConflict) ==
                MergeContributorType.KeepDestination)
            {
                return false;
            }

            TreeChangedNode wkChangedNode = treeHandler.GetChangedNodeForPath(wkInfo, path);

            if (wkChangedNode == null)
            {
                return true;
            }

            // Side effect: a file that is already checked out gets its destination revision
            // swapped for a clone of the workspace revision with Id set to -1, marking it as the
            // local checked-out revision.
            if (wkChangedNode.CheckedOut &&
                fileConflict.Dst != null)
            {
                RevisionInfo checkedoutRevisionInfo =
                    RevisionInfoCloner.CloneRevision(wkChangedNode.RevInfo);
                checkedoutRevisionInfo.Id = -1;
                fileConflict.SetDestinationRevisionInfo(checkedoutRevisionInfo);
            }

            return !wkChangedNode.CheckedOut;
        }

        /// <summary>
        /// Returns the original exception unless it is a CmException with one of the four lock keys
        /// and the merge is from head. In that case ITEM_LOCK_OUT_OF_DATE maps to
        /// ITEM_LOCK_OUT_OF_DATE_ON_MERGE_FROM_HEAD and the other three keys all map to
        /// ITEM_ALREADY_LOCKED_ON_MERGE_FROM_HEAD, keeping the original arguments.
        /// </summary>
        static Exception GetError(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            Exception coException,
            IItemHandler itemHandler,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            CmException ex = coException as CmException;
            if (ex == null)
                return coException;

            if (ex.KeyMessage != "ITEM_LOCK_OUT_OF_DATE" &&
                ex.KeyMessage != "ITEM_ALREADY_LOCKED" &&
                ex.KeyMessage != "ITEM_SMART_LOCK_RETAINED_OUT_OF_DATE" &&
                ex.KeyMessage != "ITEM_SMART_LOCK_DIFFERENT_BRANCH_OUT_OF_DATE")
            {
                return coException;
            }

            if (!IsMergeFromHead(
                wkInfo, mount, mergeSource, itemHandler, wkTreeHandler))
                return coException;

            string newErrorCode = ex.KeyMessage == "ITEM_LOCK_OUT_OF_DATE" ?
                "ITEM_LOCK_OUT_OF_DATE_ON_MERGE_FROM_HEAD" :
                "ITEM_ALREADY_LOCKED_ON_MERGE_FROM_HEAD";

            return new CmClientException(newErrorCode, ex.GetExceptionArguments());
        }

        static void CheckoutDestination(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            FileConflict fileConflict,
            string path,
            IItemHandler itemHandler,
            IWorkspaceTreeHandler wkTreeHandler,
            IOperationsHandler opHandler)
        {
            // IgnoreFailed makes failures come back in SkippedErrors instead of being thrown, so
            // GetError can rewrite them.
            WkCheckoutResult result = opHandler.OpCheckout(new string[] { path },
                OpCheckoutOptions.IgnoreFailed);

            // Only the first skipped error is reported; a single path is checked out, so there is
            // at most one node involved.
            if (result.SkippedErrors.Count != 0)
            {
                throw GetError(
                    wkInfo, mount, mergeSource, result.SkippedErrors[0].Error, itemHandler, wkTreeHandler);
            }

            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;

            if (fileConflict.Dst == null)
                return;

            // Uses the first workspace node, which is the single path checked out above.
            fileConflict.SetDestinationRevisionInfo(result.WkNodes[0].RevInfo);
        }

        /// <summary>
        /// True only for a plain merge whose source changeset lies on the workspace's current
        /// branch, that branch id is non-negative, and the changeset is that branch's head.
        /// </summary>
        static bool IsMergeFromHead(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeSource mergeSource,
            IItemHandler itemHandler,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            if (!IsNormalMerge(mergeSource.mergeOptions))
                return false;

            BranchInfo wkBranch = wkTreeHandler.GetWorkingBranch(wkInfo, mount);

            if (wkBranch == null)
                return false;

            ChangesetInfo srcChangeset = itemHandler.GetChangesetInfo(
                mergeSource.repInfo.Id, mergeSource.srcCsetId);

            if (srcChangeset.BranchId != wkBranch.BranchId)
                return false;

            if (srcChangeset.BranchId < 0)
                return false;

            BranchInfo srcBranch = CmConnection.Get().GetBranchHandler(
                mergeSource.repInfo.Server).GetBranchInfo(mergeSource.repInfo.Id, srcChangeset.BranchId);

            // The head check compares the branch's current changeset with the merge source
            // changeset.
            return srcBranch != null && srcBranch.Changeset == mergeSource.srcCsetId;
        }

        /// <summary>
        /// A merge is normal when it is none of cherry-pick, subtractive, interval or manual.
        /// </summary>
        static bool IsNormalMerge(MergeOptions mergeOptions)
        {
            return !(
                MergeOptionsChecker.IsCherrypick(mergeOptions) ||
                MergeOptionsChecker.IsSubstractive(mergeOptions) ||
                MergeOptionsChecker.IsInterval(mergeOptions) ||
                MergeOptionsChecker.IsManual(mergeOptions));
        }
    }
}
