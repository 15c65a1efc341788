/*
 * Applies the solved directory conflicts of a merge to the workspace, one conflict at a time. For
 * each conflict it first works out which operations to apply and which to undo, then collects and
 * sorts the add and move operations the conflict depends on, and then runs dependencies, undos and
 * applies in that order inside one workspace transaction. A DeletedTreeRestorer shared by all
 * conflicts records the items deleted along the way, so a later conflict that moves such an item
 * restores the delete instead. The add and move dependency lists belong to the caller:
 * dependencies collected for a conflict that then fails are added back to them. A conflict that
 * fails is reported to the user and logged, and the remaining conflicts are still processed.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Merge.ApplyMergeOperations;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Locks;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.LogWrapper;

#endregion

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    /// <summary>
    /// Holds no state of its own apart from the logger; everything a conflict needs is passed in as
    /// parameters.
    /// </summary>
    internal class ApplyDirectoryConflicts
    {
        /// <summary>
        /// Conflicts are applied in list order, and every element must be a DirectoryConflict
        /// because the foreach casts each one. The per-conflict result is ignored, so one failing
        /// conflict never stops the next.
        /// </summary>
        internal static void Apply(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            ApplyMerge.Timers timers,
            StoreMergeProgress storeMergeProgress,
            MergeOperationsApplier opsApplier,
            OperationsApplierPath operationsApplierPath,
            ApplyMerge.INotifyMessage mergeNotifier,
            IWorkspaceTreeHandler treeHandler,
            ArrayList solvedConflicts,
            List<DiffChanged> addDependencies,
            List<DiffMoved> moveDependencies,
            WorkspaceNodeFinder wkNodeFinder,
            MergePathResolver pathResolver,
            StoreMergedChanges mergeChangesStorer,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            MergeWorkspaceOperations wkOps,
            bool bIsCherrypickMerge)
        {
            // TickCount is in milliseconds; this start value is adjusted in the finally block
            // before the elapsed time is recorded.
            int startTime = System.Environment.TickCount;

            try
            {
                // Returning here still runs the finally block, so even an empty call records its
                // elapsed time.
                if (solvedConflicts == null ||
                    solvedConflicts.Count == 0)
                    return;

                // A single restorer serves the whole list, so a delete applied for an earlier
                // conflict is known when a later conflict moves the same item.
                DeletedTreeRestorer deletedRestorer = DeletedTreeRestorer.Build(
                    wkInfo, mount, treeHandler);

                // Created once per call and handed to the dependency lookup of every conflict, so
                // all conflicts in the list see the same dictionary.
                Dictionary<object, Difference> sharedAddDependencies
                    = new Dictionary<object, Difference>();

                DependenciesTreeFinder dependenciesTreeFinder = 
                    new DependenciesTreeFinder(wkNodeFinder);

                foreach (DirectoryConflict conflict in solvedConflicts)
                {
                    ApplyDirectoryConflict(
                        wkInfo,
                        mount,
                        timers,
                        storeMergeProgress,
                        opsApplier,
                        operationsApplierPath,
                        mergeNotifier,
                        treeHandler,
                        deletedRestorer,
                        conflict,
                        addDependencies,
                        moveDependencies,
                        sharedAddDependencies,
                        dependenciesTreeFinder,
                        pathResolver,
                        mergeChangesStorer,
                        pathsInUse,
                        updateProgress,
                        wkOps,
                        bIsCherrypickMerge);
                }
            }
            finally
            {
                // Moving the start forward by the dependency and sorting totals keeps that time
                // out of ProcessDirectoryConflicts when UpdateTimer measures from the given start.
                // Example: start 1000, dependencies 30 and sorting 20 give a start of 1050, so at
                // tick 1200 the recorded time is 150 instead of 200.
                startTime = startTime +
                    timers.ProcessDirectoryConflictsDependencies +
                    timers.GetSortedOperations;

                timers.UpdateTimer(startTime, ref timers.ProcessDirectoryConflicts);
            }
        }

        /// <summary>
        /// Returns true when the conflict was applied or had nothing to do, false when it was
        /// reported as not applicable. The first try only builds lists and changes nothing in the
        /// workspace, so its failure needs no rollback; the second try changes the workspace inside
        /// a transaction.
        /// </summary>
        static bool ApplyDirectoryConflict(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            ApplyMerge.Timers timers,
            StoreMergeProgress storeMergeProgress,
            MergeOperationsApplier opsApplier,
            OperationsApplierPath operationsApplierPath,
            ApplyMerge.INotifyMessage mergeNotifier,
            IWorkspaceTreeHandler treeHandler,
            DeletedTreeRestorer deletedRestorer,
            DirectoryConflict conflict,
            List<DiffChanged> addDependencies,
            List<DiffMoved> moveDependencies,
            Dictionary<object, Difference> sharedAddDependencies,
            DependenciesTreeFinder dependenciesTreeFinder,
            MergePathResolver pathResolver,
            StoreMergedChanges mergeChangesStorer,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            MergeWorkspaceOperations wkOps,
            bool bIsCherrypickMerge)
        {
            List<Difference> opsToApply = new List<Difference>();
            List<Difference> opsToUndo = new List<Difference>();
            // Both start as null so that a failure before the lookup gives RestoreDependencies
            // nothing to put back.
            DirectoryConflictDependencies dependencies = null;
            List<Difference> allDependencies = null;

            try
            {
                GetOperationsToApplyAndToUndo(
                    deletedRestorer, conflict, opsToApply, opsToUndo, updateProgress);

                // A conflict with nothing to apply or undo is still saved as processed, exactly as
                // a successful one is.
                if (!HasOperations(opsToApply, opsToUndo))
                {
                    storeMergeProgress.SaveDirectoryConflicts(
                        mount.Mount, new List<DirectoryConflict>() { conflict });
                    return true;
                }

                // The lookup sees the undo list as it stands before the filtering below.
                dependencies = GetConflictDependencies(
                    timers, opsToApply, opsToUndo, addDependencies, moveDependencies,
                    sharedAddDependencies, dependenciesTreeFinder);

                // Null when the conflict has no dependencies; the processing step then does
                // nothing for them.
                allDependencies = GetSortedDependencies(
                    wkInfo, mount, timers, treeHandler, dependencies, pathResolver);

                // The undo list and the sorted dependencies go through the same filter against the
                // operations to apply; the dependencies are copied into a new list before being
                // passed in.
                opsToUndo = DirectoryConflictOperationsFilter.FilterOpsUnderDeleteToApply(
                    opsToApply, opsToUndo, dependenciesTreeFinder, updateProgress);

                if (allDependencies != null && allDependencies.Count > 0)
                {
                    allDependencies = DirectoryConflictOperationsFilter.FilterOpsUnderDeleteToApply(
                        opsToApply, new List<Difference>(allDependencies), dependenciesTreeFinder, 
                        updateProgress);
                }
            }
            catch (Exception ex)
            {
                // Errors here include the exception from NeedMoveAPreviouslyDeletedItem. Any
                // dependencies already collected are added back to the shared lists before the
                // user is told.
                RestoreDependencies(
                    timers, dependencies, addDependencies, moveDependencies);

                NotifyNonApplicableConflict(
                    mount, mergeNotifier, conflict, bIsCherrypickMerge, ex);
                return false;
            }

            // The transaction starts only after all lists were built without error, and every
            // workspace change below happens inside it.
            TransactionManager.Get().CreateMainWorkspaceTransaction(
                wkInfo, LockingOperationType.Merge);

            try
            {
                // Dependencies run first so the items they add or move are in place before the
                // conflict's own undos and applies, which run after them in that order.
                ProcessConflictDependencies(
                    mount.RepSpec,
                    opsApplier,
                    operationsApplierPath,
                    deletedRestorer,
                    allDependencies,
                    pathsInUse,
                    updateProgress,
                    mergeChangesStorer,
                    wkOps,
                    timers);

                ProcessConflictOperationsToUndo(
                    opsApplier,
                    opsToUndo,
                    pathsInUse,
                    updateProgress);

                ProcessConflictOperationsToApply(
                    mount.RepSpec,
                    opsApplier,
                    operationsApplierPath,
                    deletedRestorer,
                    opsToApply,
                    pathsInUse,
                    updateProgress,
                    mergeChangesStorer,
                    timers,
                    wkOps);

                // The workspace transaction is committed before the merged changes, and progress
                // is saved last, so a conflict is recorded as done only after both commits
                // succeed.
                TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);

                mergeChangesStorer.CommitMergeChanges();

                storeMergeProgress.SaveDirectoryConflicts(
                    mount.Mount, new List<DirectoryConflict>() { conflict });
                return true;
            }
            catch (Exception ex)
            {
                // Dependencies go back to the shared lists and the transaction is rolled back
                // before the failure is reported.
                RestoreDependencies(
                    timers, dependencies, addDependencies, moveDependencies);

                TransactionManager.Get().RollbackMainWorkspaceTransaction(wkInfo);

                NotifyNonApplicableConflict(
                    mount, mergeNotifier, conflict, bIsCherrypickMerge, ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the lists in exactly one of three ways and stops at the first that matches: a move
        /// of an item deleted earlier yields a single delete to undo; a conflict whose operations
        /// merge into one yields that operation, counted in progress here; otherwise the conflict's
        /// own apply and undo lists are copied. NeedMoveAPreviouslyDeletedItem may throw.
        /// </summary>
        static void GetOperationsToApplyAndToUndo(
            DeletedTreeRestorer deletedRestorer, DirectoryConflict conflict,
            List<Difference> opsToApply, List<Difference> opsToUndo,
            UpdateProgress updateProgress)
        {
            if (NeedMoveAPreviouslyDeletedItem(deletedRestorer, conflict))
            {
                opsToUndo.Add(GetDeleteToRestore(deletedRestorer, conflict));
                return;
            }

            Difference mergedOperation = OperationsMerger.MergeConflictOperations(conflict);
            if (mergedOperation != null)
            {
                opsToApply.Add(mergedOperation);
                updateProgress.AddAppliedOperation();
                return;
            }

            AddRangeToDifferencesList(opsToApply, conflict.GetOperationsToApply());
            AddRangeToDifferencesList(opsToUndo, conflict.GetOperationsToUndo());
        }

        /// <summary>
        /// True when either list has at least one element; a null list counts as empty.
        /// </summary>
        static bool HasOperations(
            List<Difference> opsToApply, List<Difference> opsToUndo)
        {
            if (opsToApply != null && opsToApply.Count > 0)
                return true;

            return opsToUndo != null && opsToUndo.Count > 0;
        }

        /// <summary>
        /// The tree finder is passed twice because it implements both checker interfaces the lookup
        /// takes. The time spent is added to the dependency timer.
        /// </summary>
        static DirectoryConflictDependencies GetConflictDependencies(
            ApplyMerge.Timers timers,
            List<Difference> opsToApply,
            List<Difference> opsToUndo,
            List<DiffChanged> addDependencies,
            List<DiffMoved> moveDependencies,
            Dictionary<object, Difference> sharedAddDependencies,
            DependenciesTreeFinder dependenciesTreeFinder)
        {
            int startTime = System.Environment.TickCount;

            try
            {
                return DirectoryConflictDependenciesFinder.GetConflictDependencies(
                    opsToApply,
                    opsToUndo,
                    addDependencies,
                    moveDependencies,
                    sharedAddDependencies,
                    dependenciesTreeFinder,
                    dependenciesTreeFinder);
            }
            finally
            {
                timers.UpdateTimer(startTime, ref timers.ProcessDirectoryConflictsDependencies);
            }
        }

        /// <summary>
        /// Adds the added and moved dependencies of a conflict back to the shared lists; null or
        /// empty dependencies add nothing. Its time also counts under the dependency timer.
        /// </summary>
        static void RestoreDependencies(
            ApplyMerge.Timers timers,
            DirectoryConflictDependencies dependencies,
            List<DiffChanged> addDependencies,
            List<DiffMoved> moveDependencies)
        {
            int startTime = System.Environment.TickCount;

            try
            {
                if (dependencies == null || dependencies.IsEmpty())
                    return;

                if (dependencies.Added.Count > 0)
                    addDependencies.AddRange(dependencies.Added);

                if (dependencies.Moved.Count > 0)
                    moveDependencies.AddRange(dependencies.Moved);
            }
            finally
            {
                timers.UpdateTimer(startTime, ref timers.ProcessDirectoryConflictsDependencies);
            }
        }

        /// <summary>
        /// Places the dependencies in the adds and moves to apply of a fresh MergeResult so the
        /// general sorter can order them, and returns null when there are none. Building the result
        /// is timed under the dependency timer and the sort itself under GetSortedOperations.
        /// </summary>
        static List<Difference> GetSortedDependencies(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            ApplyMerge.Timers timers,
            IWorkspaceTreeHandler treeHandler,
            DirectoryConflictDependencies dependencies,
            MergePathResolver pathResolver)
        {
            if (dependencies == null || dependencies.IsEmpty())
                return null;

            int startTime = System.Environment.TickCount;

            MergeResult mergeResult = new MergeResult();
            mergeResult.ResultConflicts = new MergeTreeResult();

            if (dependencies.Added.Count > 0)
            {
                mergeResult.ResultConflicts.AddsToApply.AddRange(dependencies.Added);
            }

            if (dependencies.Moved.Count > 0)
            {
                mergeResult.ResultConflicts.MovesToApply.AddRange(dependencies.Moved);
            }

            timers.UpdateTimer(startTime, ref timers.ProcessDirectoryConflictsDependencies);

            startTime = System.Environment.TickCount;

            try
            {
                return SortMergeOperations.Sort(
                    wkInfo, mount, pathResolver, treeHandler, mergeResult);
            }
            finally
            {
                timers.UpdateTimer(startTime, ref timers.GetSortedOperations);
            }
        }

        /// <summary>
        /// Dependencies go through the same per-operation path as the conflict's own operations to
        /// apply; only the timer they are counted in differs.
        /// </summary>
        static void ProcessConflictDependencies(
            RepositorySpec repSpec,
            MergeOperationsApplier opsApplier,
            OperationsApplierPath operationsApplierPath,
            DeletedTreeRestorer deletedRestorer,
            List<Difference> sortedDependencies,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            StoreMergedChanges changesStorer,
            MergeWorkspaceOperations wkOps,
            ApplyMerge.Timers timers)
        {
            int startTime = System.Environment.TickCount;

            try
            {
                ProcessConflictOperationsToApply(
                    repSpec,
                    opsApplier,
                    operationsApplierPath,
                    deletedRestorer,
                    sortedDependencies,
                    pathsInUse,
                    updateProgress,
                    changesStorer,
                    timers,
                    wkOps);
            }
            finally
            {
                timers.UpdateTimer(startTime, ref timers.ProcessDirectoryConflictsDependencies);
            }
        }

        /// <summary>
        /// Applies the operations in list order; a null or empty list does nothing.
        /// </summary>
        static void ProcessConflictOperationsToApply(
            RepositorySpec repSpec,
            MergeOperationsApplier opsApplier,
            OperationsApplierPath operationsApplierPath,
            DeletedTreeRestorer deletedRestorer,
            List<Difference> ops,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            StoreMergedChanges changesStorer,
            ApplyMerge.Timers timers,
            MergeWorkspaceOperations wkOps)
        {
            if (ops == null || ops.Count == 0)
                return;

            foreach (Difference applyOp in ops)
            {
                ProcessConflictOperationToApply(
                    repSpec,
                    opsApplier,
                    operationsApplierPath,
                    deletedRestorer,
                    applyOp,
                    pathsInUse,
                    updateProgress,
                    changesStorer,
                    timers,
                    wkOps);
            }
        }

        /// <summary>
        /// Chooses the action by status; any other status does nothing. Progress is counted here
        /// only for deletes and moves, copies receive updateProgress themselves, and xlink
        /// operations are not counted here.
        /// </summary>
        static void ProcessConflictOperationToApply(
            RepositorySpec repSpec,
            MergeOperationsApplier opsApplier,
            OperationsApplierPath operationsApplierPath,
            DeletedTreeRestorer deletedRestorer,
            Difference applyOp,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress,
            StoreMergedChanges mergeChangesStorer,
            ApplyMerge.Timers timers,
            MergeWorkspaceOperations wkOps)
        {
            switch (applyOp.Status)
            {
                case Difference.DiffNodeStatus.Deleted:
                    // The delete is recorded with the restorer before it is applied, which is what
                    // lets a later conflict that moves this item restore it through
                    // NeedMoveAPreviouslyDeletedItem.
                    string wkPath = operationsApplierPath.GetDiffWkPath(applyOp);
                    deletedRestorer.AddAppliedDeletedItem(wkPath, applyOp.ItemId);
                    opsApplier.ProcessDelete(wkPath, applyOp);
                    updateProgress.AddAppliedOperation();
                    break;

                case Difference.DiffNodeStatus.Added:
                    if (applyOp is DiffXlinkChanged)
                    {
                        opsApplier.ProcessAddedXlink((DiffXlinkChanged)applyOp);
                        break;
                    }

                    // The true flag marks an added copy; changed copies below pass false.
                    opsApplier.ProcessConflictCopy(applyOp, true, pathsInUse, updateProgress);
                    break;

                case Difference.DiffNodeStatus.Moved:
                    opsApplier.ProcessMove(applyOp as DiffMoved, pathsInUse);
                    updateProgress.AddAppliedOperation();
                    break;

                case Difference.DiffNodeStatus.Changed:
                    if (applyOp is DiffXlinkChanged)
                    {
                        DiffXlinkChanged xlinkDiff = (DiffXlinkChanged)applyOp;

                        // A changed writable xlink gets no processing at all in this method.
                        if (xlinkDiff.Xlink.Writable)
                            break;

                        ProcessCopiedXlink(
                            xlinkDiff, repSpec, operationsApplierPath,
                            mergeChangesStorer, timers, wkOps);
                        break;
                    }

                    opsApplier.ProcessConflictCopy(applyOp, false, pathsInUse, updateProgress);
                    break;
            }
        }

        /// <summary>
        /// Wraps one xlink into one-element parallel lists, as ProcessChangedXlinks takes batches
        /// in which the same index in each list describes one xlink: its workspace path, the client
        /// xlink resolved against repSpec, and its file system protection.
        /// </summary>
        static void ProcessCopiedXlink(
            DiffXlinkChanged diff,
            RepositorySpec repSpec,
            OperationsApplierPath operationsApplierPath,
            StoreMergedChanges changesStorer,
            ApplyMerge.Timers timers,
            MergeWorkspaceOperations wkOps)
        {
            List<string> wkPaths = new List<string>();
            List<ClientXlink> clientXlinks = new List<ClientXlink>();
            List<int> fsProtections = new List<int>();

            Xlink xlink = diff.Xlink;
            ClientXlink clientXlink = XlinkResolver.Get().ConvertXlinkToClientXlink(
                xlink, repSpec);

            clientXlinks.Add(clientXlink);
            wkPaths.Add(operationsApplierPath.GetDiffWkPath(diff));
            fsProtections.Add(diff.ItemFSProtection);

            CopyOperationsApplier.ProcessChangedXlinks(
                wkPaths, clientXlinks, fsProtections, wkOps, changesStorer, timers);
        }

        /// <summary>
        /// Reverts the operations in list order; Changed entries have no case and are skipped.
        /// Undone deletes receive pathsInUse and updateProgress, while undone adds and moves are
        /// counted in progress here.
        /// </summary>
        static void ProcessConflictOperationsToUndo(
            MergeOperationsApplier opsApplier,
            List<Difference> ops,
            PathsInUse pathsInUse,
            UpdateProgress updateProgress)
        {
            if (ops == null || ops.Count == 0)
                return;

            foreach (Difference undoOp in ops)
            {
                switch (undoOp.Status)
                {
                    case Difference.DiffNodeStatus.Deleted:
                        opsApplier.UndoDelete(undoOp, pathsInUse, updateProgress);
                        break;

                    case Difference.DiffNodeStatus.Added:
                        opsApplier.UndoAdd(undoOp);
                        updateProgress.AddAppliedOperation();
                        break;

                    case Difference.DiffNodeStatus.Moved:
                        opsApplier.UndoMove(undoOp as DiffMoved, pathsInUse);
                        updateProgress.AddAppliedOperation();
                        break;
                }
            }
        }

        /// <summary>
        /// True only when all of these hold: the conflict has no destination resolution, it is a
        /// MoveSourceDeleteConflict flagged IsMoveDelete, and the source item was deleted earlier
        /// through the restorer. When that deleted item had changes inside, it throws instead, with
        /// the source path in the message, which ends up in the user notice.
        /// </summary>
        static bool NeedMoveAPreviouslyDeletedItem(
            DeletedTreeRestorer deletedRestorer, DirectoryConflict conflict)
        {
            if (conflict.HasDestinationResolution())
                return false;

            if (!(conflict is MoveSourceDeleteConflict))
                return false;

            MoveSourceDeleteConflict moveDeleteConflict = (MoveSourceDeleteConflict)conflict;

            if (!moveDeleteConflict.IsMoveDelete)
                return false;

            object itemId = moveDeleteConflict.SrcDiff.ItemId;

            if (!deletedRestorer.IsPreviouslyDeletedItem(itemId))
                return false;

            if (deletedRestorer.HadChangesInside(itemId))
            {
                throw new Exception(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CannotRestoreDeleteWithChangesInside),
                    conflict.SrcDiff.Path));
            }

            return true;
        }

        /// <summary>
        /// Builds a Deleted diff placed at the move's destination path and parent, carrying the
        /// revision the restorer kept for the deleted item, so undoing that delete brings the item
        /// back where the move would have put it.
        /// </summary>
        static Difference GetDeleteToRestore(
            DeletedTreeRestorer deletedRestorer, DirectoryConflict conflict)
        {
            DiffMoved moved = (DiffMoved)conflict.SrcDiff;

            RevisionInfo deletedRevision =
                deletedRestorer.GetPreviouslyDeleteRevision(moved.ItemId);

            return new DiffChanged(
                deletedRevision,
                moved.ItemFSProtection,
                moved.DstPath,
                moved.DstParentItemId,
                Difference.DiffNodeStatus.Deleted);
        }

        /// <summary>
        /// Sends the user a localized message with the conflict title, source and destination
        /// operations and the error text, then logs the same details with both diffs' types, paths
        /// and item ids. A null exception shows the localized unknown-error text to the user and
        /// "unknown" in the log.
        /// </summary>
        static void NotifyNonApplicableConflict(
            MountPointWithPath mount,
            ApplyMerge.INotifyMessage mergeNotifier,
            DirectoryConflict conflict,
            bool bIsCherrypickMerge,
            Exception ex)
        {
            DirectoryConflictUserInfo conflictUserInfo =
                DirectoryConflictMessages.GetDirectoryConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

            mergeNotifier.NotifyMsg(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DirConflictCannotBeApplied),
                conflictUserInfo.ConflictTitle,
                conflictUserInfo.SourceOperation,
                conflictUserInfo.DestinationOperation,
                ex == null ?
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UnknownError) :
                    ex.Message));

            // The eighth argument is a newline, so the error text in the log starts on its own
            // line.
            mLog.InfoFormat(
                "The conflict {0} with src op {1} on '{2}' ({3}) & dst op {4} on '{5}' ({6}) " +
                "cannot be applied because of: {7} Error:{8}StackTrace: {9}",
                conflict.GetType(),
                conflict.SrcDiff.GetType(),
                conflict.SrcDiff.Path,
                conflict.SrcDiff.ItemId,
                conflict.DstDiff.GetType(),
                conflict.DstDiff.Path,
                conflict.DstDiff.ItemId,
                System.Environment.NewLine,
                ex == null ? "unknown" : ex.Message,
                ex == null ? string.Empty : ex.StackTrace);
        }

        /// <summary>
        /// Copies an untyped list into the result, casting each element to Difference; a null list
        /// adds nothing.
        /// </summary>
        static void AddRangeToDifferencesList(
            List<Difference> result, IList itemsToAdd)
        {
            if (itemsToAdd == null)
                return;

            foreach (Difference item in itemsToAdd)
                result.Add(item);
        }

        /// <summary>
        /// One logger named "Merge" shared by every call.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Merge");

        /// <summary>
        /// Adapts the WorkspaceNodeFinder to the two checker interfaces used by the dependency
        /// lookup and the filter; it keeps no other state.
        /// </summary>
        class DependenciesTreeFinder : IItemLoadedChecker, IItemUnderFolderChecker
        {
            internal DependenciesTreeFinder(WorkspaceNodeFinder wkNodeFinder)
            {
                mWkNodeFinder = wkNodeFinder;
            }

            bool IItemLoadedChecker.IsItemLoaded(string itemCmPath, object itemId)
            {
                //in case of move op, its parent folder might not exist in the destination path tree
                //yet, we should use the dst path only for those cases, using ItemId is not accurate
                //enough in this case.
                if (mWkNodeFinder.IsValidPathForItem(itemCmPath, itemId))
                    return true;

                // Falls back to looking the item up by id: any known workspace path counts as
                // loaded.
                return mWkNodeFinder.GetItemPath(itemId) != null;
            }

            bool IItemUnderFolderChecker.IsItemUnderFolder(
                string itemCmPath, object itemId, object folderItemId)
            {
                return mWkNodeFinder.IsItemUnderFolder(itemCmPath, itemId, folderItemId);
            }

            readonly WorkspaceNodeFinder mWkNodeFinder;
        }
    }
}
