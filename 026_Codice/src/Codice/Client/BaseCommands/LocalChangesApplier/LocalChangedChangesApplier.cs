/*
 * Checks out files, either as a queued batch or as a single path on demand, and keeps the result
 * in step. The constructor builds the checkout modifiers from the mode. TmChangesToUndo adds skip
 * lock, skip xlink check and skip triggers, and IgnoreFailedCOs adds IgnoreFailed. DoCheckouts
 * runs the checkout and rethrows any after-trigger exception. When SkipLock is set, it also adds
 * the checked out paths to result.SkippedLocks. ApplyPendingCOs records each checked out node's
 * Name as a path. For each skipped error it drops the matching controlled changes and keeps the
 * error.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    internal class LocalChangedChangesApplier<T> where T : class
    {
        internal LocalChangedChangesApplier(
            IChangeInfoConverter<T> converter,
            LocalChangesApplierMode mode)
        {
            mConverter = converter;
            mCoCmdImpl = new CheckoutCmdImpl(null);

            mCoOptions = CheckoutModifiers.ProcessSymlinks;

            if (mode == LocalChangesApplierMode.TmChangesToUndo)
            {
                mCoOptions |= CheckoutModifiers.SkipLock
                    | CheckoutModifiers.SkipUnderModifiableXlinkCheck
                    | CheckoutModifiers.SkipTriggersExecution;
            }

            if (mode == LocalChangesApplierMode.IgnoreFailedCOs)
            {
                mCoOptions |= CheckoutModifiers.IgnoreFailed;
            }
        }

        internal void AddPendingCheckout(string path)
        {
            mPendingCOs.Add(path);
        }

        internal void ApplyPendingCOs(LocalChangesApplierResult<T> result)
        {
            if (mPendingCOs.Count == 0)
                return;

            WkCheckoutResult coResult = DoCheckouts(
                mPendingCOs.ToArray(), result.SkippedLocks);

            // Only nodes that came back from the checkout are recorded; failed paths show up in
            // SkippedErrors instead.
            foreach (WorkspaceTreeNode node in coResult.WkNodes)
                result.AddPath(node.Name);

            foreach (ItemError error in coResult.SkippedErrors)
            {
                FilterControlledChangesForItem(error.Path, result.ControlledChanges);
                result.IgnoredErrors.Add(error);
            }

            mPendingCOs.Clear();
        }

        void FilterControlledChangesForItem(
            string path, IList<T> controlledChanges)
        {
            // Changes that hold any of Added, Deleted or CheckedOut are kept. Other changes at
            // exactly the failed path are removed. The loop runs backwards so that RemoveAt does
            // not shift indexes still to be visited.
            ChangeTypes COandLocks = ChangeTypes.Added |
                    ChangeTypes.Deleted | ChangeTypes.CheckedOut;

            // Remove controlled changes for those that failed checkout.
            // This is important only when updating from server, because we include
            // server changes on controlled changes, and later group it by path.
            // So a rectification failing checkout can overwrite the actual controlled change
            for (int i = controlledChanges.Count - 1; i >= 0; i--)
            {
                ChangeInfo info = mConverter.Convert(controlledChanges[i]);
                if (ChangeTypesOperator.ContainsAny(info.ChangeTypes, COandLocks))
                    continue;

                if (!PathHelper.IsSamePath(info.Path, path))
                    continue;

                controlledChanges.RemoveAt(i);
            }
        }

        internal void Clear()
        {
            mPendingCOs.Clear();
        }

        internal RevisionInfo ApplyCheckout(
            string path, LocalChangesApplierResult<T> result)
        {
            WkCheckoutResult coResult = DoCheckouts(
                new string[] { path }, result.SkippedLocks);

            if (coResult == null)
                return null;

            // Skipped errors are kept even when no node comes back.
            result.IgnoredErrors.AddRange(coResult.SkippedErrors);

            // Returns null when no node came back, which callers such as the move applier take to
            // mean the checkout did not happen.
            if (coResult.WkNodes == null || coResult.WkNodes.Count < 1)
                return null;

            WorkspaceTreeNode wkNode = coResult.WkNodes[0];
            return wkNode == null ? null : wkNode.RevInfo;
        }

        WkCheckoutResult DoCheckouts(string[] pathsToCheckout, List<string> skippedLocks)
        {
            WkCheckoutResult coResult = mCoCmdImpl.CheckOut(pathsToCheckout, null, mCoOptions);

            if (coResult.HasTriggerFailed)
                throw coResult.AfterTriggerException;

            UpdateSkippedLocks(CheckoutCmdImpl.GetCheckedOutPaths(coResult), skippedLocks);

            return coResult;
        }

        void UpdateSkippedLocks(IList<string> paths, List<string> skippedLocks)
        {
            // Passes only when SkipLock is in the options, which happens only in TmChangesToUndo
            // mode.
            if ((mCoOptions & CheckoutModifiers.SkipLock) != CheckoutModifiers.SkipLock)
                return;

            PathHelper.AddNewPaths(paths, skippedLocks);
        }

        List<string> mPendingCOs = new List<string>();

        CheckoutCmdImpl mCoCmdImpl;
        CheckoutModifiers mCoOptions;
        IChangeInfoConverter<T> mConverter;
    }
}
