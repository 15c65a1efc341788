/*
 * Applies the differences of one mount to a changed tree during a check-in and reports the ones it
 * cannot apply as conflicts. Added, deleted and moved differences are first ordered by
 * ComplexDependenciesChecker, which calls back through IsSourceUnderDeleted, and changed ones are
 * appended after them. Operations are retried in a queue until a pass makes no progress; then the
 * delayed operations are added and the queue is retried once more. Each operation checks for
 * conflicts against the head tree through the shared HeadNodeCachedFinder and, when clear, updates
 * the tree through ChangedTreeOperations. Whatever is left in the queue is turned into conflicts,
 * one per item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.GameUI.Checkin.ConflictCheckers;
using Codice.Client.GameUI.Checkin.DifferencesApplier;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Merge.Dependencies;
using Codice.CM.Common.Tree;
using Codice.CM.Server.Merge;

namespace Codice.Client.GameUI.Checkin
{
    public class MountDifferencesApplier :
        ComplexDependenciesChecker.IDeletedSourceChecker
    {
        /// <summary>
        /// Callback used to store a merged file-system protection for an item of a mount.
        /// </summary>
        public interface IUpdateCiDataFsProtection
        {
            void Update(
                MountPointId mountId,
                object itemId,
                int fsProtection);
        }

        /// <summary>
        /// True when the source parent of a move is the deleted directory or lies beneath it in the
        /// head tree. A deleted file never counts as containing a move source.
        /// </summary>
        public bool IsSourceUnderDeleted(
            DiffMoved move,
            Difference deleted)
        {
            if (!deleted.IsDirectory)
                return false;

            if (move.SrcParentItemId.Equals(deleted.ItemId))
                return true;

            return mHeadFinder.IsItemUnderFolder(
                move.SrcParentItemId,
                deleted.ItemId);
        }

        /// <summary>
        /// Private; callers go through the static ApplyDifferences, which builds one applier per
        /// difference tree.
        /// </summary>
        MountDifferencesApplier(
            MountPointWithPath mount,
            HeadNodeCachedFinder headFinder,
            IUpdateCiDataFsProtection updateCiFsProtection,
            ChangedTreeOperations chgOps,
            MountAddedDirsLoadedFromHead reusedDirs,
            bool bSkipWarnings)
        {
            mMount = mount;
            mHeadFinder = headFinder;
            mUpdateCiFsProtection = updateCiFsProtection;

            mChgOps = chgOps;
            mReusedDirs = reusedDirs;

            mPathResolver = new MergePathResolver(headFinder);
            mbSkipWarnings = bSkipWarnings;
        }

        public static void ApplyDifferences(
            CheckinDifferencesTree diffs,
            IList<CheckinConflict> conflicts,
            List<GluonFileConflict> fileConflicts,
            HeadNodeCachedFinder headFinder,
            IUpdateCiDataFsProtection updateCiFsProtection,
            ChangedTreeOperations chgOps,
            MountAddedDirsLoadedFromHead reusedDirs,
            bool bSkipWarnings)
        {
            MountDifferencesApplier applier = new MountDifferencesApplier(
                diffs.Mount,
                headFinder,
                updateCiFsProtection,
                chgOps,
                reusedDirs,
                bSkipWarnings);

            applier.ApplyDifferences(diffs, conflicts, fileConflicts);
        }

        void ApplyDifferences(
            CheckinDifferencesTree diffs,
            IList<CheckinConflict> conflicts,
            List<GluonFileConflict> fileConflicts)
        {
            DependenciesOperations operationsToApply =
                GetOperationsToApply(diffs);

            TryToApplyOperations(operationsToApply);

            // The operations still in the queue after both rounds are the ones that could not be
            // applied.
            AddConflicts(operationsToApply.Operations, conflicts, fileConflicts);
        }

        /// <summary>
        /// Delayed operations are appended only after the main queue has settled, so they run after
        /// everything that could be applied in the first round.
        /// </summary>
        void TryToApplyOperations(DependenciesOperations ops)
        {
            TryToApplyOperations(ops.Operations);

            foreach (Difference delayedOp in ops.DelayedOperations)
                ops.Operations.Enqueue(delayedOp);

            TryToApplyOperations(ops.Operations);
        }

        /// <summary>
        /// Failing operations go back to the end of the queue. The counter tracks failures since
        /// the last success, and the loop stops once it reaches the queue size, meaning every
        /// remaining operation has failed in a row. With A and B queued: A fails (1), B fails (2),
        /// and 2 is not below 2, so both stay. If B had succeeded, the count would reset and A
        /// would be retried.
        /// </summary>
        bool TryToApplyOperations(Queue<Difference> operations)
        {
            int nOperationsAnalyzedInARow = 0;

            while (operations.Count > 0 && nOperationsAnalyzedInARow < operations.Count)
            {
                Difference op = operations.Dequeue();

                if (TryApplyOperation(op))
                {
                    nOperationsAnalyzedInARow = 0;
                    continue;
                }

                nOperationsAnalyzedInARow++;
                operations.Enqueue(op);
            }

            return operations.Count == 0;
        }

        bool TryApplyOperation(Difference op)
        {
            // Dispatches by operation kind. A false result keeps the operation in the queue for a
            // later retry.
            OperationType operationType =
                DifferenceClassifier.GetOperationType(op);

            switch (operationType)
            {
                case OperationType.Added:
                    return TryApplyAdded(op);

                case OperationType.Changed:
                    return TryApplyChanged(op);

                case OperationType.ChangedFsProtection:
                    return TryApplyChangedFsProtection(
                        mMount.Id, op, mHeadFinder,
                        mUpdateCiFsProtection,
                        mChgOps, mPathResolver);

                case OperationType.Copied:
                    return TryApplyCopied(op);

                case OperationType.Deleted:
                    return TryApplyDeleted(op);

                case OperationType.Moved:
                    return TryApplyMoved((DiffMoved)op);

                case OperationType.Replaced:
                    return TryApplyReplaced(op);

                default:
                    throw new NotSupportedException(
                        string.Format("The change {0} is not supported", operationType));
            }
        }

        bool TryApplyAdded(Difference added)
        {
            AddedConflictChecker.ConflictType conflictType =
                AddedConflictChecker.GetConflictType(added, mHeadFinder);

            // A missing parent may still be created by another operation, so the add is retried
            // later.
            if (conflictType == AddedConflictChecker.ConflictType.MissingParent)
                return false;

            if (conflictType == AddedConflictChecker.ConflictType.None)
            {
                // Only an xlink difference supplies an xlink; for other adds it stays null.
                ClientXlink xlink = null;
                if (added is DiffXlinkChanged)
                    xlink = ((DiffXlinkChanged)added).Xlink as ClientXlink;

                mChgOps.AddNode(
                    mPathResolver.GetDifferencePath(added),
                    added.RevInfo,
                    xlink);

                return true;
            }

            // Beyond None and MissingParent, only PathInUse is handled; any other type throws.
            if (conflictType != AddedConflictChecker.ConflictType.PathInUse)
            {
                throw new NotSupportedException(
                    string.Format("Conflict type {0} not supported",
                        conflictType));
            }

            // An added directory whose path already holds a plain directory in the head reuses it.
            // The head directory is recorded against the added item id and only a structure node
            // is created. Added files, added xlinks, and head entries that are files or xlinks
            // stay unapplied.
            if (!added.IsDirectory)
                return false;

            if (added is DiffXlinkChanged)
                return false;

            TreeNode parentNode;
            if (!PathChecker.TryGetParent(
                added.ParentItemId, added.Path, mHeadFinder, out parentNode))
                return false;

            TreeNode childNode = PathChecker.GetChildByName(
                parentNode, added.Path);
            if (!childNode.IsDirectory())
                return false;

            if (XlinkTreeNode.IsXlinkNode(childNode))
                return false;

            mReusedDirs.AddLoadedDirectoryFromHead(added.ItemId, childNode);
            mChgOps.CreateStructureNode(mPathResolver.GetDifferencePath(added));

            return true;
        }

        bool TryApplyChanged(Difference changed)
        {
            if (ChangedConflictChecker.HasConflicts(changed, mHeadFinder))
                return false;

            if (!(changed is DiffXlinkChanged))
            {
                mChgOps.ChangeNode(
                    mPathResolver.GetDifferencePath(changed));
                return true;
            }

            // For xlinks, the node is marked changed first. Its xlink is then reconciled by
            // comparing the base xlink, the difference's xlink and the node's current xlink.
            DiffXlinkChanged xlinkChanged = (DiffXlinkChanged)changed;

            TreeChangedNode changedNode = mChgOps.ChangeNode(
                mPathResolver.GetDifferencePath(changed));

            // Both sides already hold the same xlink, so there is nothing to merge.
            if (!XlinkChangedChecker.IsChanged(changedNode.Xlink, xlinkChanged.Xlink))
                return true;

            // The node still holds the base xlink, so the difference's xlink is taken as is.
            if (!XlinkChangedChecker.IsChanged(xlinkChanged.BaseXlink, changedNode.Xlink))
            {
                changedNode.Xlink = xlinkChanged.Xlink;
                return true;
            }

            // Both sides changed. The starting point is the difference's xlink when its target
            // changed from the base, otherwise the node's current one. A clone of it receives
            // expansion rules merged from all three xlinks.
            Xlink sourceXlink =
                XlinkChangedChecker.IsTargetChanged(xlinkChanged.BaseXlink, xlinkChanged.Xlink) ?
                    xlinkChanged.Xlink : changedNode.Xlink;

            ClientXlink mergedXlink = ClientXlink.IsClientXlink(sourceXlink) ?
                ((ClientXlink)sourceXlink).CloneClientXlink() : ClientXlink.Clone(sourceXlink);

            mergedXlink.ExpansionRules =
                ExpansionRulesMergeResolver.MergeExpansionRulesFromGameUiCheckin(
                    mMount.RepSpec,
                    mergedXlink.RepSpec,
                    changed.Path,
                    xlinkChanged.BaseXlink,
                    xlinkChanged.Xlink,
                    changedNode.Xlink);

            changedNode.Xlink = mergedXlink;

            return true;
        }

        /// <summary>
        /// MissingItem defers the operation. AlreadyChanged counts as applied without touching the
        /// tree. Every other type marks the node changed.
        /// </summary>
        static bool TryApplyChangedFsProtection(
            MountPointId mountId,
            Difference changed,
            HeadNodeCachedFinder headFinder,
            IUpdateCiDataFsProtection updateCiFsProtection,
            ChangedTreeOperations chgTreeOperations,
            MergePathResolver pathResolver)
        {
            ChangedFsProtectionConflictChecker.ConflictType conflictType =
                ChangedFsProtectionConflictChecker.GetConflictType(
                    changed, headFinder);

            if (conflictType == ChangedFsProtectionConflictChecker.ConflictType.MissingItem)
                return false;

            if (conflictType == ChangedFsProtectionConflictChecker.ConflictType.AlreadyChanged)
                return true;

            chgTreeOperations.ChangeNode(pathResolver.GetDifferencePath(changed));

            if (conflictType != ChangedFsProtectionConflictChecker.ConflictType.FsProtectionConflict)
                return true;

            // On a protection conflict, the base, head and difference protections are merged. Only
            // a result that differs from the difference's own value is pushed to the check-in data
            // through the callback.
            int headProtection = MergeFsProtections.Merge(
                changed.BaseItemFSProtection,
                headFinder.GetItemNode(changed.ItemId, changed.Path).ItemFSProtection,
                changed.ItemFSProtection);

            if (headProtection != changed.ItemFSProtection)
                updateCiFsProtection.Update(mountId, changed.ItemId, headProtection);

            return true;
        }

        bool TryApplyCopied(Difference copied)
        {
            if (CopiedConflictChecker.HasConflicts(copied, mHeadFinder))
                return false;

            mChgOps.CopyNode(
                mPathResolver.GetDifferencePath(copied),
                copied.RevInfo);

            return true;
        }

        bool TryApplyDeleted(Difference deleted)
        {
            // The skip-warnings flag reaches only the delete and move checkers.
            if (DeletedConflictChecker.HasConflicts(
                deleted, mbSkipWarnings, mHeadFinder))
                return false;

            mChgOps.DeleteNode(
                mPathResolver.GetDifferencePath(deleted));

            return true;
        }

        bool TryApplyMoved(DiffMoved moved)
        {
            if (MovedConflictChecker.HasConflicts(
                moved, mbSkipWarnings, mHeadFinder))
                return false;

            mChgOps.MoveNode(
                mPathResolver.GetMovedSrcPath(moved),
                mPathResolver.GetMovedDstPath(moved));

            return true;
        }

        bool TryApplyReplaced(Difference replaced)
        {
            if (ReplacedConflictChecker.HasConflicts(replaced, mHeadFinder))
                return false;

            mChgOps.ReplaceNode(
                mPathResolver.GetDifferencePath(replaced),
                replaced.RevInfo);

            return true;
        }

        /// <summary>
        /// Drains the remaining queue into conflicts. An item id already reported is skipped, so
        /// several leftover operations on one item yield one conflict. Every leftover operation
        /// must map to a conflict, otherwise this throws.
        /// </summary>
        void AddConflicts(
            Queue<Difference>   notAppliedOperations,
            IList<CheckinConflict> conflicts,
            List<GluonFileConflict> fileConflicts)
        {
            HashSet<object> alreadyAddedConflicts = new HashSet<object>();

            while (notAppliedOperations.Count > 0)
            {
                Difference op = notAppliedOperations.Dequeue();

                if (alreadyAddedConflicts.Contains(op.ItemId))
                    continue;

                GluonFileConflict fileConflict;
                CheckinConflict conflict = GetConflict(op, out fileConflict);

                if (conflict == null)
                    throw new NotSupportedException(
                        string.Format("A conflict should be found for {0} ({1}",
                            op.Path, op.Status));

                alreadyAddedConflicts.Add(op.ItemId);

                // Only changed and replaced operations can produce a file conflict; for the others
                // it stays null.
                if (fileConflict != null)
                    fileConflicts.Add(fileConflict);

                conflicts.Add(conflict);
            }
        }

        CheckinConflict GetConflict(
            Difference op, out GluonFileConflict fileConflict)
        {
            OperationType operationType =
                DifferenceClassifier.GetOperationType(op);

            // Set before the switch so the cases that do not pass it out still leave it null.
            fileConflict = null;

            switch (operationType)
            {
                case OperationType.Added:
                    return AddedConflictChecker.GetConflict(
                        mMount, op, mHeadFinder);

                case OperationType.Changed:
                    return ChangedConflictChecker.GetConflict(
                        mMount, op, mHeadFinder, out fileConflict);

                case OperationType.ChangedFsProtection:
                    return ChangedFsProtectionConflictChecker.GetConflict(
                        mMount, op, mHeadFinder);

                case OperationType.Copied:
                    return CopiedConflictChecker.GetConflict(
                        mMount, op, mHeadFinder);

                case OperationType.Deleted:
                    return DeletedConflictChecker.GetConflict(
                        mMount, op, mHeadFinder);

                case OperationType.Moved:
                    return MovedConflictChecker.GetConflict(
                        mMount, (DiffMoved)op, mHeadFinder);

                case OperationType.Replaced:
                    return ReplacedConflictChecker.GetConflict(
                        mMount, op, mHeadFinder, out fileConflict);
            }

            throw new NotSupportedException(
                string.Format("The change {0} is not supported", operationType));
        }

        DependenciesOperations GetOperationsToApply(CheckinDifferencesTree diffs)
        {
            // This object is handed in as the IDeletedSourceChecker used to order moves against
            // deletes.
            DependenciesOperations ops =
                ComplexDependenciesChecker.ProcessComplexDependencies(
                    diffs.Added, diffs.Deleted, diffs.Moved, this);

            // Changed differences go to the end of the queue, after the ordered added, deleted and
            // moved ones.
            foreach (Difference changed in diffs.Changed)
                ops.Operations.Enqueue(changed);

            return ops;
        }

        readonly MountPointWithPath mMount;
        readonly MountAddedDirsLoadedFromHead mReusedDirs;
        readonly HeadNodeCachedFinder mHeadFinder;
        readonly IUpdateCiDataFsProtection mUpdateCiFsProtection;

        readonly ChangedTreeOperations mChgOps;
        /// <summary>
        /// Turns each difference into the tree path the operations act on, backed by the same head
        /// finder.
        /// </summary>
        readonly MergePathResolver mPathResolver;
        readonly bool mbSkipWarnings;
    }
}
