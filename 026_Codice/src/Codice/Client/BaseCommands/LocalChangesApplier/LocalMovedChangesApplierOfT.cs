/*
 * Applies one local move and reconciles it with the controlled move it may continue or undo.
 * ApplyMoved first looks for a live controlled move whose current path equals the local move's old
 * path, then runs OpMove. If the content differs and the item is not already checked out, it
 * checks out the new path through the changed-changes applier. When that checkout returns no
 * revision, the matching controlled move is dropped and processing stops. A controlled move that
 * the local move takes back to its origin is dropped or turned into a checkout. Any other
 * controlled move is retargeted to the new path. A local move with no controlled match is recorded
 * as a path. Errors are logged and rethrown.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    internal class LocalMovedChangesApplier<T> where T : class
    {
        internal LocalMovedChangesApplier(
            LocalChangedChangesApplier<T> changedApplier,
            IChangeInfoConverter<T> converter,
            IChangeUpdater<T> updater,
            bool bAreTmpChangesToUndo)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();
            mChangedApplier = changedApplier;

            mConverter = converter;
            mUpdater = updater;

            if (bAreTmpChangesToUndo)
                mMoveOptions |= OpMoveOptions.SkipUnderModifiableXlinkCheck;
        }

        internal void ApplyMoved(ChangeInfo moved, LocalChangesApplierResult<T> result)
        {
            try
            {
                T controlledMoved = FindMovedOnSrc(moved, result.ControlledChanges);

                // The move is done before the checkout, so DoCheckout works on the item at its new
                // path.
                mOpHandler.OpMove(moved.OldPath, moved.Path, mMoveOptions);

                RevisionInfo coRev = null;
                if (NeedCheckout(moved, result.ControlledChanges))
                {
                    coRev = DoCheckout(moved.Path, result);

                    // A null revision means no node came back from the checkout. In that case the
                    // controlled move, if any, is removed and nothing is recorded.
                    if (coRev == null)
                    {
                        if (controlledMoved == null)
                            return;

                        result.ControlledChanges.Remove(controlledMoved);
                        return;
                    }
                }

                if (controlledMoved != null)
                {
                    ChangeInfo movedInfo = mConverter.Convert(controlledMoved);

                    if (!IsUndoMove(moved, movedInfo, result.ControlledChanges))
                    {
                        CombinedMoved(moved,
                            controlledMoved, movedInfo, result.ControlledChanges,
                            coRev);
                        return;
                    }
                    else
                    {
                        // An undone move without a checkout leaves the item unchanged at its
                        // original place, so its controlled change is removed. With a checkout it
                        // becomes a checkout there.
                        if (coRev == null)
                        {
                            result.ControlledChanges.Remove(controlledMoved);
                            return;
                        }

                        ConvertMoveToCheckout(moved, controlledMoved, movedInfo, coRev);
                        return;
                    }
                }

                // Reached only when there was no matching controlled move.
                result.AddPath(moved.Path);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Locall move '{0}' to '{1}' cannot be applied. Error:{2}",
                    moved.OldPath, moved.Path, ex.Message);
                throw;
            }
        }

        T FindMovedOnSrc(ChangeInfo moved, IList<T> controlledChanges)
        {
            // Takes the last match in list order by scanning from the end.
            for (int i = controlledChanges.Count - 1; i >= 0; i--)
            {
                T change = controlledChanges[i];
                ChangeInfo info = mConverter.Convert(change);

                if (ChangeTypesOperator.ContainsAny(info.ChangeTypes,
                        ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
                    continue;

                if (!ChangeTypesOperator.ContainsAny(info.ChangeTypes, ChangeTypes.Moved))
                    continue;

                if (!PathHelper.IsSamePath(info.Path, moved.OldPath))
                    continue;

                return change;
            }

            return null;
        }

        void CombinedMoved(
            ChangeInfo moved, T change, ChangeInfo changeInfo, IList<T> controlledChanges,
            RevisionInfo coRev)
        {
            // String.Replace rewrites every occurrence of the old path inside Path. For example, a
            // controlled move from /wk/a.txt to /wk/b.txt followed by a local move from /wk/b.txt
            // to /wk/c/b.txt gives Path /wk/c/b.txt. OldPath is kept as /wk/a.txt.
            changeInfo.Path = changeInfo.Path.Replace(moved.OldPath, moved.Path);
            if (coRev != null)
                changeInfo.RevInfo = coRev;
            changeInfo.LocalInfo = moved.LocalInfo;
            mUpdater.UpdateChange(change);
        }

        void ConvertMoveToCheckout(
            ChangeInfo movedInfo, T change, ChangeInfo changeInfo, RevisionInfo coRev)
        {
            changeInfo.Path = changeInfo.OldPath;
            changeInfo.LocalInfo = movedInfo.LocalInfo;
            changeInfo.OldPath = null;
            changeInfo.ChangeTypes = ChangeTypes.CheckedOut;
            changeInfo.RevInfo = coRev;
            mUpdater.UpdateChange(change);
        }

        RevisionInfo DoCheckout(string path, LocalChangesApplierResult<T> result)
        {
            return mChangedApplier.ApplyCheckout(path, result);
        }

        /// <summary>
        /// Counts as an undo only when the local move lands on the controlled move's old path and
        /// that path's parent is not itself an Added change.
        /// </summary>
        bool IsUndoMove(ChangeInfo localMoved, ChangeInfo controlledMoved, IList<T> changes)
        {
            if (!PathHelper.IsSamePath(controlledMoved.OldPath, localMoved.Path))
                return false;

            string parentPath = Path.GetDirectoryName(localMoved.Path);

            foreach (T change in changes)
            {
                ChangeInfo changeInfo = mConverter.Convert(change);

                if (!ChangeTypesOperator.ContainsAny(changeInfo.ChangeTypes, ChangeTypes.Added))
                    continue;

                if (PathHelper.IsSamePath(changeInfo.Path, parentPath))
                    return false;
            }

            return true;
        }

        bool NeedCheckout(ChangeInfo moved, IList<T> controlledChanges)
        {
            // A checkout is needed only when the content changed and no checkout is recorded on
            // the move, on its revision, or among the controlled changes at the new path.
            if (moved.SimilarityPerUnit == 1d)
                return false; // no diff

            if (ChangeTypesOperator.ContainsAny(moved.ChangeTypes, ChangeTypes.CheckedOut))
            {
                return false;
            }

            if (moved.RevInfo != null && moved.RevInfo.CheckedOut)
            {
                return false;
            }

            return !IsPathCheckedOut(moved.Path, controlledChanges);
        }

        bool IsPathCheckedOut(string path, IList<T> controlledChanges)
        {
            foreach (T change in controlledChanges)
            {
                ChangeInfo info = mConverter.Convert(change);

                // With a single flag, AreAllSet matches any change that has CheckedOut among its
                // types.
                if (!ChangeTypesOperator.AreAllSet(info.ChangeTypes, ChangeTypes.CheckedOut))
                    continue;

                if (PathHelper.IsSamePath(info.Path, path))
                    return true;
            }

            return false;
        }

        private static readonly ILog mLog = LogManager.GetLogger("ApplyLocal");

        OpMoveOptions mMoveOptions = OpMoveOptions.None;
        IOperationsHandler mOpHandler;
        LocalChangedChangesApplier<T> mChangedApplier;

        IChangeInfoConverter<T> mConverter;
        IChangeUpdater<T> mUpdater;
    }
}
