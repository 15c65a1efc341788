/*
 * Undoes checkouts and local changes whose content turns out to be identical to the loaded
 * revision. It reads workspace status, either for the whole workspace or per requested path. It
 * then keeps only entries that are Changed or CheckedOut, that fall within the requested paths,
 * and whose content shows no real difference. Changed items that are not checked out are first
 * checked out, with locks and triggers skipped, so that one undo-checkout call can revert every
 * kept path. That work runs with the workspace locked, under a temporary working-branch resolver
 * that is restored afterwards, and inside a main workspace transaction that rolls back on any
 * exception.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.CheckIn.dependencies;

namespace Codice.Client.BaseCommands
{
    public class UncoUnchangedCmdImpl : CmdImpl
    {
        public UncoUnchangedCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
            mCmdNotifier = notifier;
        }
        public List<string> UncoUnchanged(
            WorkspaceInfo wkInfo, IList paths, UncoUnchangedModifiers flags)
        {
            // Collects every path that will be reverted and is also the return value, so an empty
            // list means nothing was touched.
            List<string> uncheckedOut = new List<string>();
            IList<ChangeInfo> changes = GetChanges(wkInfo, paths);
            if (changes == null || changes.Count == 0)
                return uncheckedOut;

            List<string> pathsToUnco = new List<string>();
            foreach (ChangeInfo chg in changes)
            {
                // Entries carrying change types beyond Changed and CheckedOut are left alone.
                if (ChangeTypesOperator.ContainsOther(chg.ChangeTypes, 
                    ChangeTypes.Changed | ChangeTypes.CheckedOut))
                    continue;
                if (!IsValidChanged(chg.Path, paths, flags))
                    continue;

                // A true result means real content differences remain, so the item is kept as it
                // is.
                if (HasChanges(wkInfo, chg))
                    continue;

                // Changed-only items must be checked out before they can be undone; already
                // checked-out items go straight to uncheckedOut.
                if (!IsCheckout(chg))
                    pathsToUnco.Add(chg.Path);

                uncheckedOut.Add(chg.Path);
            }

            // Returning here avoids taking the workspace lock when nothing qualifies.
            if (uncheckedOut.Count == 0)
                return uncheckedOut;

            ITransactionManager transManager = TransactionManager.Get();
            transManager.LockWorkspace(wkInfo, LockingOperationType.Undo);

            try
            {
                // The previous resolver is kept so the inner finally can put it back, even when
                // the undo throws.
                IWorkingBranchIdResolver currentWkResolver =
                    WorkingBranchResolverProvider.SetCustomWorkingBranchResolver(wkInfo,
                        new Common.WorkingWithoutBranchResolver());
                try
                {
                    transManager.CreateMainWorkspaceTransaction(wkInfo, LockingOperationType.Undo);

                    try
                    {
                        // Must run before UndoCheckout so that every changed-only path is in
                        // checked-out state when the undo happens.
                        Checkout(pathsToUnco);

                        // The changed-only paths are passed as skippedLocks, matching the SkipLock
                        // flag they were just checked out with.
                        UndoCheckout(wkInfo, uncheckedOut, pathsToUnco);

                        transManager.CommitMainWorkspaceTransaction(wkInfo);
                        return uncheckedOut;
                    }
                    catch
                    {
                        // The rollback happens before the rethrow, so the caller still sees the
                        // original exception.
                        transManager.RollbackMainWorkspaceTransaction(wkInfo);
                        throw;
                    }
                }
                finally
                {
                    WorkingBranchResolverProvider.RestoreCustomWorkingBranchResolver(wkInfo,
                        currentWkResolver);
                }
            }
            finally
            {
                transManager.UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// The pathsToUnco parameter receives every path to revert, not only the changed-only
        /// subset.
        /// </summary>
        void UndoCheckout(
            WorkspaceInfo wkInfo, IList<string> pathsToUnco, IList<string> skippedLocks)
        {
            if (pathsToUnco == null || pathsToUnco.Count == 0)
                return;

            UndoCheckoutCmdImpl cmd = new UndoCheckoutCmdImpl(wkInfo, mCmdNotifier, null);
            cmd.UndoCheckout(pathsToUnco, skippedLocks, UndoCheckoutModifiers.None);
        }

        void Checkout(List<string> pathsToCo)
        {
            if (pathsToCo == null || pathsToCo.Count == 0)
                return;

            // This checkout is only an intermediate step toward the undo, so it takes no lock and
            // runs no triggers.
            CheckoutModifiers flags =
                CheckoutModifiers.SkipLock | CheckoutModifiers.SkipTriggersExecution;

            CheckoutCmdImpl cmd = new CheckoutCmdImpl(mCmdNotifier);
            cmd.CheckOut(pathsToCo.ToArray(), null, flags);
        }

        /// <summary>
        /// A null or empty path list means the whole workspace is scanned.
        /// </summary>
        IList<ChangeInfo> GetChanges(WorkspaceInfo wkInfo, IList paths)
        {
            if (paths == null || paths.Count == 0)
            {
                return GetChangesFromWkInfo(wkInfo);
            }

            return GetChangesFromPathList(wkInfo, paths);
        }

        IList<ChangeInfo> GetChangesFromWkInfo(
            WorkspaceInfo wkInfo)
        {
            WorkspaceStatusCmdImpl impl = new WorkspaceStatusCmdImpl(mCmdNotifier); 

            WorkspaceStatusResult result = impl.GetChanges(
                wkInfo, STATUS_OPTIONS, new MovedMatchingOptions());

            return result.Changes;
        }

        IList<ChangeInfo> GetChangesFromPathList(
            WorkspaceInfo wkInfo, IList paths)
        {
            // Above EFFICIENCY_LIMIT, one whole-workspace scan replaces per-path queries. For
            // example, 6 paths give a single scan, while 3 paths give three recursive queries. Any
            // extra results are filtered out later by IsValidChanged.
            if (paths.Count > EFFICIENCY_LIMIT)
            {
                return GetChangesFromWkInfo(wkInfo);
            }

            List<ChangeInfo> mergedChanges = new List<ChangeInfo>();
            WorkspaceStatusCmdImpl impl = new WorkspaceStatusCmdImpl(mCmdNotifier); 
            foreach (string path in paths)
            {
                WorkspaceStatusResult result = impl.GetChanges(
                    wkInfo, path,
                    STATUS_OPTIONS, new MovedMatchingOptions(),
                    SearchChanges.RecursionDepth.Infinity);

                mergedChanges.AddRange(result.Changes);
            }

            return mergedChanges;
        }

        static bool HasChanges(WorkspaceInfo wkInfo, ChangeInfo chg)
        {
            if (IsCheckout(chg))
                return IsChangedCheckout(wkInfo, chg);

            return IsChangedChanged(chg);
        }

        /// <summary>
        /// Files are compared on disk against their local info. Directories are judged from the
        /// workspace tree's changed node instead.
        /// </summary>
        static bool IsChangedCheckout(
            WorkspaceInfo wkInfo, ChangeInfo changed)
        {
            if (changed.RevInfo.Type != EnumRevisionType.enDirectory)
            {
                return ChangedFileChecker.IsChangedFsNode(
                    changed.WkLocalInfo, changed.Path, changed.LocalInfo, true);
            }

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            TreeChangedNode changedNode = wkTreeHandler.GetChangedNodeForPath(
                wkInfo, changed.Path);

            // No changed node for the path means the directory counts as unchanged.
            if (changedNode == null)
                return false;

            // A directory counts as changed if its node is not normal, has changed children, has
            // replaced protection, or is an edited xlink.
            if (!changedNode.Normal) return true;

            if (changedNode.HasChildren) return true;

            if (changedNode.IsReplacedFsProtection)
                return true;

             if (!changedNode.Xlinked)
                return false;

            XlinkEditionChecker checker = new XlinkEditionChecker(wkInfo, wkTreeHandler);
            return checker.IsXlinkEdited(changedNode);
        }

        static bool IsChangedChanged(
            ChangeInfo chg)
        {
            return ChangedFileChecker.IsChangedFsNode(
                chg.WkLocalInfo, chg.Path, chg.LocalInfo,
                true);
        }

        static bool IsCheckout(
            ChangeInfo chg)
        {
            return ChangeTypesOperator.ContainsAny(chg.ChangeTypes, ChangeTypes.CheckedOut);
        }

        /// <summary>
        /// With no path list, every change is accepted. Otherwise only exact matches are accepted,
        /// plus descendants when Recurse is set. For example, with paths {"/wk/src"},
        /// "/wk/src/a.cs" passes only with Recurse.
        /// </summary>
        static bool IsValidChanged(
            string candidatePath, IList paths, UncoUnchangedModifiers flags)
        {
            if (paths == null || paths.Count == 0)
            {
                return true;
            }

            foreach (string p in paths)
            {
                if (PathHelper.IsSamePath(candidatePath, p))
                    return true;

                if ((flags & UncoUnchangedModifiers.Recurse) == UncoUnchangedModifiers.Recurse && 
                    PathHelper.IsContainedOn(candidatePath, p))
                {
                    return true;
                }
            }

            return false;
        }

        const int EFFICIENCY_LIMIT = 5;

        const ChangeTypes CHANGES_TO_UNDO =
            ChangeTypes.Changed | ChangeTypes.CheckedOut;

        const WorkspaceStatusOptions STATUS_OPTIONS =
            WorkspaceStatusOptions.FindChanged |
            WorkspaceStatusOptions.FindCheckouts |
            WorkspaceStatusOptions.FindMoved |
            WorkspaceStatusOptions.FindCopied |
            WorkspaceStatusOptions.FindReplaced;
    }
}
