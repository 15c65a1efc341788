/*
 * Queues deleted changes, removes them in one batch, and keeps the controlled changes and result
 * paths consistent with the removal. AddPendingDeleted queues a deletion and rewrites each
 * controlled move whose new path lies under the deleted path. ApplyPendingDeleted sends all queued
 * paths to OpRemove and then works out which paths to report. Added items are skipped. A moved
 * item reports its old path, but only when the changes tree shows a deleted child of that name.
 * Paths under an already reported deleted path are dropped. A deleted directory removes earlier
 * entries below it from both the list and result.HashedPaths.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Common;
using TreeChangedNode = Codice.Client.Commands.Tree.TreeChangedNode;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    public class LocalDeletedChangesApplier<T> where T : class
    {
        internal LocalDeletedChangesApplier(
            WorkspaceInfo wkInfo,
            IChangeInfoConverter<T> converter,
            IChangeUpdater<T> updater,
            bool bAreTmpChangesToUndo)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();
            mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mWkInfo = wkInfo;
            mConverter = converter;
            mUpdater = updater;

            if (bAreTmpChangesToUndo)
                mRemoveOptions |= OpRemoveOptions.SkipUnderModifiableXlinkCheck;
        }

        internal void ApplyPendingDeleted(LocalChangesApplierResult<T> result)
        {
            if (mPendingDeleted.Count == 0)
                return;

            mOpHandler.OpRemove(GetDeletedPaths(mPendingDeleted), mRemoveOptions);

            AddFixedDeletedPaths(result);

            mPendingDeleted.Clear();
        }

        internal void AddPendingDeleted(
            ChangeInfo deleted, LocalChangesApplierResult<T> result)
        {
            mPendingDeleted.Add(deleted);

            // Walks backwards because matching changes may be removed while the loop runs.
            for (int i = result.ControlledChanges.Count - 1; i >= 0; i--)
            {
                T change = result.ControlledChanges[i];
                ChangeInfo info = mConverter.Convert(change);

                // Only live moves are considered: changes already Deleted or LocallyDeleted, and
                // changes that are not Moved, are skipped.
                if (ChangeTypesOperator.ContainsAny(info.ChangeTypes,
                        ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
                    continue;

                if (!ChangeTypesOperator.ContainsAny(info.ChangeTypes, ChangeTypes.Moved))
                    continue;

                if (!PathHelper.IsContainedOn(info.Path, deleted.Path))
                    continue;

                // If both ends of the move are under the deleted path, the move disappears with
                // it. For example, deleting /wk/src drops a move from /wk/src/x to /wk/src/y. A
                // move from /wk/old/a.txt to /wk/src/a.txt instead becomes a deletion of
                // /wk/old/a.txt.
                if (PathHelper.IsContainedOn(info.OldPath, deleted.Path))
                {
                    result.ControlledChanges.RemoveAt(i);
                    continue;
                }

                ConvertMovedSourceToDeleted(change, info);
            }
        }

        internal void Clear()
        {
            mPendingDeleted.Clear();
        }

        static string[] GetDeletedPaths(List<ChangeInfo> pendingDeleted)
        {
            List<string> paths = new List<string>(pendingDeleted.Count);
            foreach (ChangeInfo rm in pendingDeleted)
                paths.Add(rm.Path);
            return paths.ToArray();
        }

        void AddFixedDeletedPaths(LocalChangesApplierResult<T> result)
        {
            List<string> deletedPaths = new List<string>();

            foreach (ChangeInfo deleted in mPendingDeleted)
            {
                AddFixedDeletedPath(deleted, deletedPaths, result.HashedPaths);
            }

            result.AddPaths(deletedPaths);
        }

        void AddFixedDeletedPath(
            ChangeInfo deleted,
            IList<string> deletedPaths,
            Dictionary<string, object> changePaths)
        {
            // An added item is still removed by OpRemove, but no path is reported for it.
            if (ChangeTypesOperator.ContainsAny(deleted.ChangeTypes, ChangeTypes.Added))
                return;

            string deletedPath = deleted.Path;

            if (ChangeTypesOperator.ContainsAny(deleted.ChangeTypes,
                    ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                // Reports the old location, and only when IsValidDeleted finds it deleted in the
                // changes tree; otherwise nothing is reported.
                deletedPath = deleted.OldPath;

                if (!IsValidDeleted(deletedPath))
                {
                    return;
                }
            }

            // Covers children queued after their deleted parent; the directory branch below covers
            // children queued before it.
            if (IsUnderDeleted(deletedPath, deletedPaths))
                return;

            if (deleted.IsDirectory)
            {
                FilterPathsUnderDeleted(deletedPath, deletedPaths);
                FilterPathsUnderDeleted(deletedPath, changePaths);
            }

            deletedPaths.Add(deletedPath);
        }

        bool IsUnderDeleted(string rmPath, IList<string> deletedPaths)
        {
            foreach (string deleted in deletedPaths)
            {
                if (PathHelper.IsContainedOn(rmPath, deleted))
                    return true;
            }

            return false;
        }

        bool IsValidDeleted(string path)
        {
            // Converts the old parent directory to a cm path against the workspace client path and
            // looks it up in the changes tree. The result is true only if that node has a deleted
            // child with the same file name.
            TreeChangedNode node = TreeWalker.GetNodeForPath(
                WorkspacePath.ClientToCM(Path.GetDirectoryName(path), mWkInfo.ClientPath),
                mWkTreeHandler.GetChangesTree(mWkInfo)) as TreeChangedNode;

            if (node == null)
                return false;

            if (!node.HasChildren)
                return false;

            string pathName = Path.GetFileName(path);

            foreach (TreeChangedNode child in node.Children)
            {
                if (!child.Deleted)
                    continue;

                if (!PathHelper.IsSameName(pathName, child.Name))
                {
                    continue;
                }

                return true; // deleted move undone
            }

            return false;
        }

        void FilterPathsUnderDeleted(string rmPath, IList<string> deletedPaths)
        {
            for (int i = deletedPaths.Count - 1; i >= 0; i--)
            {
                if (!PathHelper.IsParentOf(rmPath, deletedPaths[i]))
                    continue;
                deletedPaths.RemoveAt(i);
            }
        }

        /// <summary>
        /// Collects the keys first, because removing from a Dictionary while enumerating its Keys
        /// throws InvalidOperationException.
        /// </summary>
        void FilterPathsUnderDeleted(string rmPath, Dictionary<string, object> changePaths)
        {
            IList<string> pathsToDelete = new List<string>();

            foreach (string changePath in changePaths.Keys)
            {
                if (!PathHelper.IsParentOf(rmPath, changePath))
                    continue;
                pathsToDelete.Add(changePath);
            }

            foreach (string path in pathsToDelete)
                changePaths.Remove(path);
        }

        /// <summary>
        /// Changes the converted ChangeInfo in place, turning it into a full-similarity deletion at
        /// the old path, and then UpdateChange writes it back to the change object.
        /// </summary>
        void ConvertMovedSourceToDeleted(T change, ChangeInfo changeInfo)
        {
            changeInfo.LocalInfo = FsNode.Missing;
            changeInfo.ChangeTypes = ChangeTypes.Deleted;
            changeInfo.Path = changeInfo.OldPath;
            changeInfo.OldPath = null;
            changeInfo.SimilarityPerUnit = 1d;
            mUpdater.UpdateChange(change);
        }

        List<ChangeInfo> mPendingDeleted = new List<ChangeInfo>();
        OpRemoveOptions mRemoveOptions = OpRemoveOptions.None;

        IOperationsHandler mOpHandler;
        IWorkspaceTreeHandler mWkTreeHandler;
        WorkspaceInfo mWkInfo;
        IChangeInfoConverter<T> mConverter;
        IChangeUpdater<T> mUpdater;
    }
}
