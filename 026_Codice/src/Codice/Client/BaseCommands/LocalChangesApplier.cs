using System.Collections.Generic;

using Codice.Client.BaseCommands.LocalChangesApplier;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Turns local changes into pending changes of the workspace: private items are added (with
    /// the parents they need), local moves are recorded as moves (their destinations' missing
    /// parents added first), changed files are checked out and locally deleted items are removed,
    /// in that order. Only the change types asked for are applied; the controlled changes of the
    /// list are kept up to date as the appliers rewrite them.
    /// </summary>
    public class LocalChangesApplier<T> where T : class
    {
        public LocalChangesApplier(
            WorkspaceInfo wkInfo,
            LocalChangesApplierMode mode,
            IChangeInfoConverter<T> converter,
            IChangeUpdater<T> updater)
        {
            mWkInfo = wkInfo;
            mConverter = converter;

            bool bAreTmpChangesToUndo = mode == LocalChangesApplierMode.TmChangesToUndo;

            mAddedApplier = new LocalAddedChangesApplier<T>(bAreTmpChangesToUndo);
            mChangedApplier = new LocalChangedChangesApplier<T>(converter, mode);
            mDeletedApplier = new LocalDeletedChangesApplier<T>(
                wkInfo, converter, updater, bAreTmpChangesToUndo);
            mMovedApplier = new LocalMovedChangesApplier<T>(
                mChangedApplier, converter, updater, bAreTmpChangesToUndo);
        }

        /// <summary>
        /// With bKeepControlledChanges the controlled changes of the list (added, moved, checked
        /// out...) go into the result too, so the appliers keep them consistent with what they
        /// apply; their paths are handed on with the applied ones.
        /// </summary>
        public LocalChangesApplierResult ApplyLocalChanges(
            IList<T> changes, ChangeTypes typesToApply, bool bKeepControlledChanges)
        {
            LocalChangesApplierResult<T> result = new LocalChangesApplierResult<T>();
            List<ChangeInfo> moved = new List<ChangeInfo>();

            foreach (T change in changes)
            {
                ChangeInfo info = mConverter.Convert(change);

                if (bKeepControlledChanges &&
                    ChangeTypesOperator.ContainsAny(info.ChangeTypes, ChangeTypesClassifier.CONTROLLED_TYPES))
                    result.ControlledChanges.Add(change);
            }

            foreach (T change in changes)
            {
                ChangeInfo info = mConverter.Convert(change);
                ChangeTypes types = ChangeTypesOperator.GetCommon(info.ChangeTypes, typesToApply);

                if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.Private))
                {
                    mAddedApplier.AddNeededParents(mWkInfo, info.Path);
                    mAddedApplier.AddPendingAdded(info.Path);
                }

                if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.LocallyMoved))
                {
                    mAddedApplier.AddNeededParents(mWkInfo, info.Path);
                    moved.Add(info);
                }

                if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.Changed))
                    mChangedApplier.AddPendingCheckout(info.Path);

                if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.LocallyDeleted))
                    mDeletedApplier.AddPendingDeleted(info, result);
            }

            mAddedApplier.ApplyPendingAdded(result);

            foreach (ChangeInfo move in moved)
            {
                TransactionManager.Get().CreateWorkspaceTransaction(mWkInfo, LockingOperationType.Move);
                try
                {
                    mMovedApplier.ApplyMoved(move, result);
                    TransactionManager.Get().CommitWorkspaceTransaction(mWkInfo);
                }
                catch
                {
                    TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);
                    throw;
                }
            }

            mChangedApplier.ApplyPendingCOs(result);
            mDeletedApplier.ApplyPendingDeleted(result);

            return ToResult(result);
        }

        LocalChangesApplierResult ToResult(LocalChangesApplierResult<T> result)
        {
            foreach (T change in result.ControlledChanges)
                result.AddPath(mConverter.Convert(change).Path);

            LocalChangesApplierResult converted = new LocalChangesApplierResult();
            converted.SkippedLocks.AddRange(result.SkippedLocks);
            converted.IgnoredErrors.AddRange(result.IgnoredErrors);
            converted.PendingChangesPaths.AddRange(result.GetPathList());
            return converted;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IChangeInfoConverter<T> mConverter;
        readonly LocalAddedChangesApplier<T> mAddedApplier;
        readonly LocalChangedChangesApplier<T> mChangedApplier;
        readonly LocalDeletedChangesApplier<T> mDeletedApplier;
        readonly LocalMovedChangesApplier<T> mMovedApplier;
    }
}
