/*
 * Updates one workspace directory and dispatches its children. Update wraps the work so that an
 * exception is reported against this directory's path instead of ending the whole update.
 * DoUpdateDirectory runs these steps in order: refresh the directory's workspace node, create the
 * directory or correct its case on disk, then walk the tree children. Each valid child is
 * reconciled through DirectoryEntriesReconciler and then queued as a pending directory, handed to
 * FileUpdater, or collected in updSymlinks for later. The directory timer excludes time spent
 * inside FileUpdater.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Matcher;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Update
{
    internal class DirectoryUpdater
    {
        internal DirectoryUpdater(
            UpdateCommonData updateData,
            FileUpdater fileUpdater)
        {
            mUpdateData = updateData;
            mFileUpdater = fileUpdater;
            mUnresolvedXlinkUpdater = new UnresolvedXlinkUpdater(updateData);
            mFsReader = new FsReader();
            mPathValidator = new PathValidator();
        }

        /// <summary>
        /// Symlink nodes are only gathered into updSymlinks here; they are not written by this
        /// method.
        /// </summary>
        public void Update(UpdateNode node, List<UpdateNode> updSymlinks)
        {
            int initTime = StatTimer.GetTime();
            // Read before the work so the file update time spent inside this call can be removed
            // from the directory timer.
            int initFileUpdaterTimer = GetFileUpdaterTimer();

            try
            {
                DoUpdateDirectory(node,
                                  mFsReader,
                                  mFileUpdater,
                                  mUnresolvedXlinkUpdater,
                                  mUpdateData,
                                  mPathValidator,
                                  updSymlinks);

                // The directory is marked visited only when its content was processed without an
                // exception.
                if (node.WkNode != null)
                    node.WkNode.bVisited = true;
            }
            catch (Exception e)
            {
                // The exception is turned into a notification and a report error line, so Update
                // itself returns normally.
                mUpdateData.MessageManager.NotifyRawException(e, node.Path);
                mUpdateData.Report.AddErrorLine(BuildUpdateReport.ExceptionError(e, node.Path, false));
            }

            int fileTimeDiff = GetFileUpdaterTimer() - initFileUpdaterTimer;
            // Moving the start time forward by the file updater's time leaves only directory work.
            // Example: start 1000, 300 ms in FileUpdater, finish 1500; the start counts as 1300,
            // so 200 ms are charged.
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerUpdateDir, initTime + fileTimeDiff);
        }

        static void DoUpdateDirectory(
            UpdateNode node,
            FsReader fsReader,
            FileUpdater fileUpdater,
            UnresolvedXlinkUpdater unresolvedXlinkUpdater,
            UpdateCommonData updateData,
            PathValidator pathValidator,
            List<UpdateNode> updSymlinks)
        {
            // The disk listing is read once here; helpers reload it after they move or rename
            // entries.
            DirectoryDiskContent diskContent = DirectoryDiskContent.Build(node.Path, fsReader);

            // For an unresolved xlink only the directory itself is ensured on disk; its children
            // are not processed.
            if (UnresolvedXlinkUpdater.IsUnresolvedXlink(node.TreeNode))
            {
                unresolvedXlinkUpdater.UpdateUnresolvedXlink(node);
                UpdateDirectoryOnDisk(node, diskContent, updateData);
                return;
            }

            CmAssert.CheckCmNull(node.TreeNode.RevInfo, "GET_REVINFO", node.Path);

            UpdateDirectoryNode(node, updateData);
            UpdateDirectoryOnDisk(node, diskContent, updateData);
            ProcessDirectoryContent(node, diskContent, fileUpdater, updateData, pathValidator, updSymlinks);
        }

        /// <summary>
        /// The workspace node is rewritten only when the update is forced or the checker finds the
        /// nodes different. The root is recognised by reference equality with UpdInfo.
        /// </summary>
        static void UpdateDirectoryNode(UpdateNode node, UpdateCommonData updateData)
        {
            bool bForce = ((updateData.Flags & UpdateFlags.Forced) == UpdateFlags.Forced);
            bool bIsRootNode = updateData.UpdInfo == node.TreeNode;

            bool bNodesAreDifferent = UpdateNodesChecker.AreDifferentNodes(
                node.WkNode, node.TreeNode, node.Mount, bIsRootNode);

            if (!bForce && !bNodesAreDifferent)
                return;

            // The refreshed workspace node is attached back to the UpdateNode so the child
            // processing below sees it.
            WorkspaceTreeNode parentWk = updateData.WkTree.UpdateWorkspaceNode(node, null);
            node.UpdateWorkspaceNode(parentWk);
        }

        static void UpdateDirectoryOnDisk(
            UpdateNode node,
            DirectoryDiskContent diskContent,
            UpdateCommonData updateData)
        {
            int initTime = StatTimer.GetTime();

            // A missing directory is created after its trailing-dot check and reported as created;
            // an existing one only gets its name case corrected.
            if (!diskContent.IsDirectoryOnDisk())
            {
                FSUnsupportedFilter.CheckTrailingDots(node.Path);
                Directory.CreateDirectory(node.Path);
                NotifyCreatedItem(node, updateData);
            }
            else
            {
                BaseServices.CorrectPathCase(node.Path, node.TreeNode.Name, node.FsNode.Name);
            }

            // Protection is applied whether the directory was just created or already existed.
            ItemFsProtectionSetter.SetItemFSProtectionIfNeeded(node, updateData, true);
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerCheckDirectoryOnDisk, initTime);
        }

        static void ProcessDirectoryContent(
            UpdateNode dirNode,
            DirectoryDiskContent diskContent,
            FileUpdater fileUpdater,
            UpdateCommonData updateData,
            PathValidator pathValidator,
            List<UpdateNode> updSymlinks)
        {
            // With no children list there is nothing to reconcile or dispatch.
            if (dirNode.TreeNode.Children == null)
                return;

            FSUnsupportedFilter.RemoveFSUnsupportedChildren(
                dirNode.TreeNode, dirNode.Path, updateData);

            // Evaluated once for the directory; it gates only files, since subdirectories are
            // always queued.
            bool bCanDownloadDir = updateData.CanUpdateDirectory(dirNode.Path);

            // Get wk children a single time and store them in a cache wkChildCache
            WorkspaceTreeChildCache workspaceChildCache = new WorkspaceTreeChildCache(
                dirNode.WkNode, dirNode.Mount);

            foreach (TreeNode child in dirNode.TreeNode.Children)
            {
                bool bIsDir = child.IsDirectory();
                // Directory and file names are both checked as plain names, and ".." is no name.
                bool bIsValidChild =
                    pathValidator.IsValidName(child.Name, 0) && child.Name != "..";

                // An invalid name is reported as a bad path error and skipped; the remaining
                // children are still processed.
                if (!bIsValidChild)
                {
                    string invalidChildPath = dirNode.Path + Path.DirectorySeparatorChar + child.Name;

                    CmClientException exception =
                        new CmClientException("ERROR_INVALID_PATH", invalidChildPath);

                    updateData.MessageManager.NotifyRawException(exception, invalidChildPath);
                    updateData.Report.AddErrorLine(
                        BuildUpdateReport.BadPathError(exception, invalidChildPath, !bIsDir));

                    continue;
                }

                MountPoint childMount = GetChildMountPoint(dirNode, child, updateData);

                // Reconciling may move entries on disk and reload diskContent, so the disk lookup
                // has to come after it.
                WorkspaceTreeNode wkNode = DirectoryEntriesReconciler.TryReconcileEntry(
                    dirNode, childMount, child, diskContent, workspaceChildCache, updateData);

                FsNode fsNode = diskContent.FindChild(child.Name);

                string fullChildPath = Path.Combine(dirNode.Path, child.Name);

                bool isDirectory = IsDirectory(child);

                // When the disk entry's kind does not suit the child's revision, it is marked
                // private to free the path. If that fails the child is reported and skipped;
                // otherwise it continues as if nothing were on disk.
                if (!UpdateNodesChecker.IsValidFsNodeType(child.RevInfo, fsNode))
                {
                    if (!TryFreePrivatePath(fullChildPath, diskContent))
                    {
                        UpdateNodesChecker.AddNotValidFsNodeTypeError(
                            fullChildPath, isDirectory, updateData);
                        continue;
                    }

                    fsNode = FsNode.Missing;
                }

                // Covers matches whose name still differs after reconciling, so the tree uses the
                // child's name before the UpdateNode is built.
                if (wkNode != null && child.Name != wkNode.Name)
                {
                    updateData.WkTree.UpdateNodeName(wkNode, child.Name, dirNode.Path);
                }

                // Subdirectories are not recursed into here; they are queued in updateData and
                // updated later.
                if (isDirectory)
                {
                    UpdateNode childNode = new UpdateNode(
                        wkNode, child, fsNode, childMount, fullChildPath);

                    updateData.AddPendingDirectory(childNode);
                    continue;
                }

                if (!bCanDownloadDir || !updateData.CanUpdateFile(fullChildPath))
                    continue;

                UpdateNode fileNode = new UpdateNode(
                    wkNode, child, fsNode, childMount, fullChildPath);

                // Symlinks are deferred through updSymlinks instead of going through FileUpdater
                // now.
                if (child.RevInfo.Type != EnumRevisionType.enSymLink)
                    fileUpdater.Update(fileNode);
                else
                    updSymlinks.Add(fileNode);
            }
        }

        /// <summary>
        /// Marks a disk entry as private so its path can be reused, reloading the listing on
        /// success. Returns false after logging if marking fails.
        /// </summary>
        static bool TryFreePrivatePath(
            string path,
            DirectoryDiskContent diskContent)
        {
            try
            {
                BaseServices.MarkAsPrivate(path);
                diskContent.ReloadDirectoryContent();
                return true;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "Private path {0} cannot be set as private. Error: {1}", path, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Plain children inherit the parent's mount. An xlink child gets a new mount point built
        /// from the xlink GUID, the parent mount id and the xlink's repository. A transformed node
        /// uses the existing update mount registered under its id.
        /// </summary>
        static MountPoint GetChildMountPoint(
            UpdateNode parentNode,
            TreeNode child,
            UpdateCommonData updateData)
        {
            if (!XlinkTreeNode.IsXlinkNode(child) &&
                !TransformedTreeNode.IsTransformedNode(child))
            {
                return parentNode.Mount;
            }

            if (XlinkTreeNode.IsXlinkNode(child))
            {
                Xlink xlink = XlinkTreeNode.GetXlink(child);
                return new MountPoint(
                    MountPointId.BuildForXlink(xlink.GUID, parentNode.Mount.Id),
                    xlink.RepSpec);
            }

            return updateData.GetUpdateMountFromId(
                TransformedTreeNode.GetTransformedMountId(child));
        }

        /// <summary>
        /// "C" marks a created item; the item is both notified and written to the report.
        /// </summary>
        static void NotifyCreatedItem(
            UpdateNode node,
            UpdateCommonData updateData)
        {
            updateData.MessageManager.NotifyUpdatedItem(
                "C",
                node.Mount.RepSpec,
                node.Path,
                node.TreeNode.RevInfo,
                true);

            updateData.MessageManager.ReportUpdatedItem(
                "C", node.Path, updateData.Report);
        }

        int GetFileUpdaterTimer()
        {
            return StatTimer.GetTimer(StatTimer.KnownTimers.timerUpdateFile);
        }

        /// <summary>
        /// Unresolved xlinks count as directories, so they are queued as pending directories and
        /// reach the unresolved xlink branch of DoUpdateDirectory.
        /// </summary>
        static bool IsDirectory(TreeNode child)
        {
            if (UnresolvedXlinkUpdater.IsUnresolvedXlink(child))
                return true;

            return child.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        readonly UpdateCommonData mUpdateData;
        readonly FsReader mFsReader;
        readonly FileUpdater mFileUpdater;
        readonly UnresolvedXlinkUpdater mUnresolvedXlinkUpdater;
        readonly PathValidator mPathValidator;

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
