/*
 * Removes from the workspace the revisions of tree nodes that the update did not visit. A walk
 * from a given node collects the paths to drop from the workspace tree and the files and
 * directories to delete on disk, skipping cloaked paths and files changed locally. The lists are
 * then applied in order: the tree handler drops the paths, files are deleted, then directories. A
 * failure is reported per item and does not stop the run. Timings go to the debug log and to the
 * delete timer.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Update
{
    internal class UpdateDeleter
    {
        internal UpdateDeleter(
            UpdateCommonData updateData,
            ICloakedFilter cloakedFilter)
        {
            mUpdateData = updateData;
            mCloakedFilter = cloakedFilter;
        }

        internal void DeleteWorkspaceRevisions(WorkspaceTreeNode node)
        {
            List<string> nodesToRemove = new List<string>();
            List<DeletedItem> dirsToRemove = new List<DeletedItem>();
            List<DeletedItem> filesToRemove = new List<DeletedItem>();

            int start = StatTimer.GetTime();

            // Every path is collected before the tree handler or the disk is touched.
            DeleteWorkspaceRevisions(
                node,
                nodesToRemove,
                dirsToRemove,
                filesToRemove,
                mCloakedFilter,
                mUpdateData.MessageManager,
                mUpdateData.Report);

            mLog.DebugFormat("DeleteWorkspaceRevisions generated data on {0} ms. Found {1} paths",
                StatTimer.GetElapsedTime(start),
                nodesToRemove.Count);

            int duration = StatTimer.GetTime();

            // Tree entries are dropped before anything is deleted on disk, and the lists arrive
            // deepest first after the reversal done in the walk.
            mUpdateData.TreeHandler.DeleteWorkspaceRevisions(
                mUpdateData.WkInfo, nodesToRemove);

            // Files go first so that directories they emptied can be removed afterward.
            DeleteFiles(filesToRemove, mUpdateData);
            DeleteDirectories(dirsToRemove, mUpdateData);

            mLog.DebugFormat("deleted files and directories {0} ms", StatTimer.GetElapsedTime(duration));

            // The delete timer covers both collection and deletion, because it runs from the first
            // reading of the clock.
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerDeleteWkRev, start);

            mLog.DebugFormat("DeleteWorkspaceRevisions on server {0} ms",
                StatTimer.GetElapsedTime(duration));
        }

        static void DeleteFiles(List<DeletedItem> files, UpdateCommonData updateData)
        {
            // Each file is tried on its own; a failure is notified and added as an error line, and
            // the loop goes on.
            foreach (DeletedItem item in files)
            {
                try
                {
                    BaseServices.DeleteFile(item.FullPath);
                    updateData.MessageManager.NotifyDeletedItem(item.FullPath, item.RevInfo);
                    updateData.MessageManager.ReportUpdatedItem("D", item.FullPath, updateData.Report);
                }
                catch (Exception ex)
                {
                    updateData.MessageManager.NotifyRawException(ex, item.FullPath);
                    updateData.Report.AddErrorLine(
                        BuildUpdateReport.ExceptionError(ex, item.FullPath, true));
                }
            }
        }

        static void DeleteDirectories(List<DeletedItem> directories, UpdateCommonData updateData)
        {
            foreach (DeletedItem item in directories)
            {
                try
                {
                    // A directory that still holds any entry, such as a kept changed file, is left
                    // in place with no message; only an empty one reaches the non-recursive
                    // delete.
                    string[] items = Directory.GetFileSystemEntries(item.FullPath, "*");

                    if (items != null && items.Length > 0)
                    {
                        continue;
                    }

                    Directory.Delete(item.FullPath);

                    updateData.MessageManager.NotifyDeletedItem(item.FullPath, item.RevInfo);
                    updateData.MessageManager.ReportUpdatedItem("D", item.FullPath, updateData.Report);
                }
                catch (Exception ex)
                {
                    updateData.MessageManager.NotifyRawException(ex, item.FullPath);
                    updateData.Report.AddErrorLine(
                        BuildUpdateReport.ExceptionError(ex, item.FullPath, false));
                }
            }
        }

        /// <summary>
        /// Breadth-first walk: the start node, then each level of children in queue order.
        /// Reversing afterward puts deeper entries first, so for a, a\b, a\b\c the order becomes
        /// a\b\c, a\b, a and a directory comes after its contents.
        /// </summary>
        void DeleteWorkspaceRevisions(
            WorkspaceTreeNode wkTree,
            List<string> nodesToRemove,
            List<DeletedItem> dirsToRemove,
            List<DeletedItem> filesToRemove,
            ICloakedFilter cloakedFilter,
            MessageManager messageManager,
            UpdateReport report)
        {
            DeleteWkNode(wkTree,
                nodesToRemove,
                dirsToRemove,
                filesToRemove,
                cloakedFilter,
                messageManager,
                report);

            // A node with no children needs no queue.
            if (!wkTree.HasChildren)
                return;

            Queue<WorkspaceTreeNode> queue = new Queue<WorkspaceTreeNode>();

            queue.Enqueue(wkTree);

            while (queue.Count > 0)
            {
                WorkspaceTreeNode node = queue.Dequeue();

                foreach (WorkspaceTreeNode child in node.Children)
                {
                    DeleteWkNode(child,
                        nodesToRemove,
                        dirsToRemove,
                        filesToRemove,
                        cloakedFilter,
                        messageManager,
                        report);

                    // Only nodes with children are queued; leaves are handled once, when their
                    // parent is dequeued.
                    if (!child.HasChildren)
                        continue;

                    queue.Enqueue(child);
                }
            }

            // filesToRemove keeps walk order and is not reversed.
            nodesToRemove.Reverse();
            dirsToRemove.Reverse();
        }

        static void DeleteWkNode(
            WorkspaceTreeNode node,
            List<string> nodesToRemove,
            List<DeletedItem> dirsToRemove,
            List<DeletedItem> filesToRemove,
            ICloakedFilter cloakedFilter,
            MessageManager messageManager,
            UpdateReport report)
        {
            string fullPath = null;

            try
            {
                // A visited node was touched by the update and stays; only the node itself is
                // skipped, and the caller still walks its children.
                if (node.bVisited)
                    return;

                fullPath = WorkspaceTreeNodePathResolver.GetNodeFullPath(node);

                // A cloaked path is neither dropped from the tree nor deleted on disk.
                if (cloakedFilter != null && cloakedFilter.IsCloaked(fullPath))
                    return;

                // The tree path is dropped even when nothing exists on disk or the file is kept
                // below.
                nodesToRemove.Add(fullPath);

                if (node.RevInfo.Type == EnumRevisionType.enDirectory)
                {
                    // A directory is queued only if it exists; whether it is empty is checked at
                    // delete time.
                    if (BaseServices.DirectoryExists(fullPath))
                        dirsToRemove.Add(new DeletedItem(fullPath, node.RevInfo));

                    return;
                }

                // Symlink revisions are tested with the symlink check, every other non-directory
                // with the file check.
                bool bPathExists = node.RevInfo.Type == EnumRevisionType.enSymLink ?
                    BaseServices.Symlink.IsSymlinkOnDisk(fullPath) : BaseServices.FileExists(fullPath);

                if (!bPathExists)
                    return;

                // A file with local changes stays on disk and is reported as modified.
                if (KeepFileOnDisk(fullPath, node, messageManager, report))
                    return;

                filesToRemove.Add(new DeletedItem(fullPath, node.RevInfo));
            }
            catch (Exception ex)
            {
                messageManager.NotifyRawException(ex, fullPath);

                // With no node or no revision to tell, the error is reported as a file.
                bool bIsFile = true;
                if (node != null && node.RevInfo != null)
                    bIsFile = node.RevInfo.Type != EnumRevisionType.enDirectory;

                report.AddErrorLine(
                    BuildUpdateReport.ExceptionError(ex, fullPath, bIsFile));
            }
        }

        static bool KeepFileOnDisk(
            string path,
            WorkspaceTreeNode node,
            MessageManager messageManager,
            UpdateReport report)
        {
            // An unchanged file may be deleted; a changed one is kept.
            if (!ChangedFileChecker.IsChanged(node.LocalInfo, path, true))
                return false;

            FileUpdater.NotifyModifiedOnDisk(path, messageManager, report);
            return true;
        }

        /// <summary>
        /// Pairs a path with its revision so the delete notifications can carry both.
        /// </summary>
        internal class DeletedItem
        {
            internal readonly string FullPath;
            internal readonly RevisionInfo RevInfo;

            internal DeletedItem(string fullPath, RevisionInfo revInfo)
            {
                FullPath = fullPath;
                RevInfo = revInfo;
            }
        }

        ICloakedFilter mCloakedFilter;

        private static readonly ILog mLog = LogManager.GetLogger("Update");

        UpdateCommonData mUpdateData;
    }
}
