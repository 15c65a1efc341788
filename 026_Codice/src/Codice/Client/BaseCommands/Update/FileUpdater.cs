/*
 * Brings one file of the target tree onto disk during an update. It chooses between downloading,
 * reusing content that already exists, refreshing only workspace metadata, or leaving a locally
 * changed file alone. Update wraps ProcessFileOnDisk, which branches on several facts: whether the
 * item already has a workspace node, whether it exists on disk, the Forced and Override flags,
 * whether the workspace repository matches the mount, and whether the disk copy changed.
 * DoUpdateFile writes the node into the update tree and hands it to the downloader, along with an
 * item handler from the per-server cache. A failure on one file is reported and does not stop the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Update
{
    internal class FileUpdater
    {
        private readonly UpdateCommonData mUpdateData;
        private FilePreserver mFilePreserver;
        private readonly ItemHandlerCache mItemHandlerCache;
        private readonly IUpdateFileDownloader mFileDownloader;

        internal IUpdateFileDownloader Downloader { get { return mFileDownloader; } }

        internal FileUpdater(UpdateCommonData updateData)
        {
            mUpdateData = updateData;
            mItemHandlerCache = new ItemHandlerCache();
            mFilePreserver = new FilePreserver(mUpdateData);
            mFileDownloader = BuildUpdateFileDownloader.ForWorkspace(
                mUpdateData.WkInfo, mUpdateData);
        }

        /// <summary>
        /// Every exception raised below, including the assertion that RevInfo is not null, is
        /// caught here. The failure is sent to the message manager and added as a file error, and
        /// the caller moves on to the next file. The timer update sits after the catch, so it runs
        /// in both outcomes.
        /// </summary>
        internal void Update(UpdateNode node)
        {
            int initTime = StatTimer.GetTime();

            try
            {
                CmAssert.CheckCmNull(
                    node.TreeNode.RevInfo, "GET_REVINFO", node.Path);

                ProcessFileOnDisk(node);

                // The workspace node is flagged as processed only when nothing threw before this
                // point.
                if (node.WkNode != null)
                    node.WkNode.bVisited = true;
            }
            catch (Exception ex)
            {
                mUpdateData.MessageManager.NotifyRawException(
                    ex, node.Path);

                mUpdateData.Report.AddErrorLine(BuildUpdateReport.ExceptionError(
                    ex, node.Path, true));
            }

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerUpdateFile, initTime);
        }

        /// <summary>
        /// Runs only on Windows with symlink support enabled. A symlink that is not already seen as
        /// a directory, and whose resolved target is an existing directory, is recreated with the
        /// directory flag set to true. The preserver then records it. Links whose target cannot be
        /// resolved, or resolves to something that is not a directory, are skipped.
        /// </summary>
        internal void RecreateSymlinksIfNeeded(List<UpdateNode> updSymlinks)
        {
            if (!PlatformIdentifier.IsWindows())
                return;

            if (!ClientConfig.Get().IsSymlinkSupportEnabledOnWindows())
                return;

            foreach (UpdateNode node in updSymlinks)
            {
                if (Directory.Exists(node.Path))
                    continue;

                string symlinkTarget;
                string targetFinalPath;

                if (!Platform.TryGetSymlinkTargetAndResolveFinalPath(
                        node.Path, out symlinkTarget, out targetFinalPath))
                    continue;

                if (!Directory.Exists(targetFinalPath))
                    continue;

                Platform.CreateOrUpdateSymlink(node.Path,
                    symlinkTarget, true);

                mFilePreserver.PreserveRecreatedSymlink(node);
            }
        }

        void ProcessFileOnDisk(UpdateNode node)
        {
            // The order of checks matters. An item with no workspace node goes down the new-file
            // path. An item missing from disk is downloaded. Otherwise the path case is corrected
            // first, and a Forced update downloads even over local changes.
            bool bExistsOnDisk = ExistFileOnDisk(node);

            if (node.WkNode == null)
            {
                ProcessNewFile(node, bExistsOnDisk);
                return;
            }

            if (!bExistsOnDisk)
            {
                DoUpdateFile(node, bExistsOnDisk);
                return;
            }

            // The name on disk can differ in case from the tree name, so the case is aligned
            // before anything else is compared or written.
            BaseServices.CorrectPathCase(node.Path,
                node.TreeNode.Name, node.FsNode.Name);

            if ((mUpdateData.Flags & UpdateFlags.Forced) == UpdateFlags.Forced)
            {
                DoUpdateFile(node, bExistsOnDisk);
                return;
            }

            // This flag is true only for the same repository without Override. In that case a
            // locally modified file is reported and kept, not overwritten.
            bool bIsSameRep = node.WkNode.RepSpec.Equals(node.Mount.RepSpec);
            bool bNotifyChangedExists = bIsSameRep &&
                !((mUpdateData.Flags & UpdateFlags.Override) == UpdateFlags.Override);

            // Dynamic workspaces skip the change check, so their files always count as unmodified.
            // For static ones, HasBeenModifiedOnDisk already reports the change when the flag
            // above is true.
            bool bModifiiedOnDisk = !mUpdateData.WkInfo.IsDynamic
                && HasBeenModifiedOnDisk(node.Path, node.WkNode.LocalInfo,
                    node.FsNode, mUpdateData.MessageManager,
                    mUpdateData.Report, bNotifyChangedExists);

            if (bModifiiedOnDisk)
            {
                ProcessModifiedOnDisk(node, bExistsOnDisk, bIsSameRep, bNotifyChangedExists);
            }
            else if (node.WkNode.RevInfo.Id == node.TreeNode.RevInfo.Id &&
                     bIsSameRep)
            {
                // Same revision id in the same repository: no download, only metadata and
                // protection may need refreshing.
                ProcessSameVersion(node);
            }
            else
            {
                // notify created and changed
                XmlNotifyCreatedAndChangedUpdatedItems(bIsSameRep, node);

                // try to preserve previous content
                if (mFilePreserver.TryToPreservePreviousContent(node))
                    return;

                // Reached when the revision differs and the preserver could not reuse the previous
                // content.
                DoUpdateFile(node, bExistsOnDisk);
            }
        }

        /// <summary>
        /// For a node that has a workspace node, a different repository or item id gives Deleted
        /// then Added. The same item with a different revision id gives Changed, whether or not the
        /// hashes match. Equal ids in the same repository give no notice.
        /// </summary>
        void XmlNotifyCreatedAndChangedUpdatedItems(bool isSameRep, UpdateNode node)
        {
            if (node.WkNode == null)
            {
                mUpdateData.MessageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                        node.WkNode.RevInfo, UpdatedItem.Type.Added);
            }
            else
            {
                if (!isSameRep || node.WkNode.RevInfo.ItemId != node.TreeNode.RevInfo.ItemId)
                {
                    mUpdateData.MessageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                        node.WkNode.RevInfo, UpdatedItem.Type.Deleted);

                    mUpdateData.MessageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                        node.TreeNode.RevInfo, UpdatedItem.Type.Added);
                }
                else if (isSameRep &&
                            node.WkNode.RevInfo.Id != node.TreeNode.RevInfo.Id &&
                            node.WkNode.RevInfo.Hash == node.TreeNode.RevInfo.Hash)
                {
                    mUpdateData.MessageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                       node.TreeNode.RevInfo, UpdatedItem.Type.Changed);
                }
                else if (node.WkNode.RevInfo.Id != node.TreeNode.RevInfo.Id &&
                         node.WkNode.RevInfo.Hash != node.TreeNode.RevInfo.Hash)
                {
                    mUpdateData.MessageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                        node.TreeNode.RevInfo, UpdatedItem.Type.Changed);
                }
            }
        }

        /// <summary>
        /// Handles an item the workspace does not know yet. If nothing is on disk, a static
        /// workspace first tries to restore unloaded content and otherwise downloads. If something
        /// is already on disk, a static workspace first tries to adopt that private content.
        /// Failing that, the file is marked private and the download runs with bExists false.
        /// </summary>
        void ProcessNewFile(UpdateNode node, bool bExists)
        {
            if (!bExists)
            {
                if (!mUpdateData.WkInfo.IsDynamic &&
                    mFilePreserver.TryToPreserveUnloadedContent(node))
                {
                    return;
                }

                DoUpdateFile(node, false);
                return;
            }

            if (!mUpdateData.WkInfo.IsDynamic &&
                mFilePreserver.TryToPreservePrivateContent(node))
                return;

            BaseServices.MarkAsPrivate(node.Path);

            DoUpdateFile(node, false);
        }

        /// <summary>
        /// When the change should be reported, the notice was already sent in HasBeenModifiedOnDisk
        /// and the local file is kept. With Override in the same repository, the file is downloaded
        /// over the change. From another repository, the local content is kept, reported, and only
        /// the workspace node is updated.
        /// </summary>
        void ProcessModifiedOnDisk(UpdateNode node,
            bool bExists, bool bIsSameRep, bool bNotifyChanged)
        {
            if (bNotifyChanged)
                return;

            if (bIsSameRep)
                DoUpdateFile(node, bExists);
            else
                UpdateLocalChangedFromOtherRep(node);
        }

        /// <summary>
        /// The workspace node is rewritten only when the node kind or the transformed mount
        /// differs, or when the filesystem protection differs. Protection on disk is then adjusted
        /// without forcing the file to stay writable.
        /// </summary>
        void ProcessSameVersion(UpdateNode node)
        {
            if (UpdateNodesChecker.AreDifferentFileNode(node.WkNode, node.TreeNode) ||
                node.WkNode.ItemFsProtection != node.TreeNode.ItemFSProtection)
            {
                mUpdateData.WkTree.UpdateWorkspaceNode(node, node.WkNode.LocalInfo);
            }

            ItemFsProtectionSetter.SetItemFSProtectionIfNeeded(node, mUpdateData,
                false);

            // if the version is the same, the file won't be downloaded by default, do nothing then.
            if (!UpdateFlagsReader.IsVerbose(mUpdateData.Flags))
                return;

            mUpdateData.MessageManager.NotifySameRevisionFile(node.Path);
            mUpdateData.Report.AddErrorLine(
                BuildUpdateReport.Warning(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgFileDateNotChangedInWk),
                    node.Path),
                node.Path, true));
        }

        void UpdateLocalChangedFromOtherRep(UpdateNode node)
        {
            NotifyModifiedOnDisk(node.Path,
                    mUpdateData.MessageManager, mUpdateData.Report);

            mUpdateData.WkTree.UpdateWorkspaceNode(node, node.WkNode.LocalInfo);
        }

        /// <summary>
        /// Returns true when the change checker flags the fs node against the stored local info.
        /// Reporting is a side effect that happens only when bNotifyChanged is true.
        /// </summary>
        static bool HasBeenModifiedOnDisk(string fileFullPath,
            FileLocalInfo wkLocalInfo, FsNode fsNode,
            MessageManager messageManager, UpdateReport report,
            bool bNotifyChanged)
        {
            if (!ChangedFileChecker.IsChangedFsNode(wkLocalInfo, fileFullPath, fsNode, true))
                return false;

            if (bNotifyChanged)
                NotifyModifiedOnDisk(fileFullPath, messageManager, report);

            return true;
        }

        /// <summary>
        /// Sends three separate notices: the message manager event, an "M" updated-item entry in
        /// the report, and a warning line.
        /// </summary>
        internal static void NotifyModifiedOnDisk(string fileFullPath,
            MessageManager messageManager, UpdateReport report)
        {
            messageManager.NotifyItemModifiedOnDisk(fileFullPath);

            messageManager.ReportUpdatedItem("M",
                fileFullPath, report);

            report.AddErrorLine(BuildUpdateReport.Warning(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ReportCmdMsgFileChangedInWk),
                fileFullPath, true));
        }

        /// <summary>
        /// The workspace node is replaced with the update-tree node before the download. A new item
        /// gets a fresh FileLocalInfo built from the current UTC time, 0 and an empty string. The
        /// handler comes from the cache, keyed by the mount's server.
        /// </summary>
        void DoUpdateFile(UpdateNode node, bool bExists)
        {
            XmlNotifier.XmlNotifyCreatedAndChangedUpdatedItems(
                mUpdateData.MessageManager, node);

            node.WkNode = mUpdateData.WkTree.UpdateWorkspaceNodeInUpdateTreeOnly(
                node, node.WkNode == null ? new FileLocalInfo(DateTime.UtcNow, 0, string.Empty) : node.WkNode.LocalInfo);

            mFileDownloader.Download(
                mItemHandlerCache.Get(node.Mount.RepSpec.Server),
                node, bExists);
        }

        /// <summary>
        /// A symlink's presence is checked on disk through the link itself; other items rely on the
        /// fs node's missing flag.
        /// </summary>
        bool ExistFileOnDisk(UpdateNode node)
        {
            if (node.FsNode.IsSymlink)
                return BaseServices.Symlink.IsSymlinkOnDisk(node.Path);

            return !node.FsNode.IsMissing;
        }
    }
}
