/*
 * Lets a file update reuse content already on disk instead of writing it again, whenever a hash
 * shows it equals the target revision. It checks three sources: a private file at the target path,
 * an unloaded file in the same directory or in its unloaded rename, and the workspace node's
 * previous content. Each Try method returns false when no match is found. On a match, Preserve
 * notifies, adjusts the file on disk, stores new local info in the workspace tree and clears the
 * node's removed flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Update
{
    class FilePreserver
    {
        internal FilePreserver(
            UpdateCommonData updateData)
        {
            mUpdateData = updateData;
        }

        /// <summary>
        /// Hashes the file currently at the path and preserves it only if the hash equals the
        /// revision's hash; otherwise nothing is changed.
        /// </summary>
        internal bool TryToPreservePrivateContent(UpdateNode node)
        {
            int initTime = System.Environment.TickCount;

            long size;
            string hash;
            CalculateDataInfo(node.Path, node.TreeNode.RevInfo.Type, out size, out hash);

            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerPreservedCalcHash, initTime);

            if (node.TreeNode.RevInfo.Hash != hash)
                return false;

            Preserve(node, size, hash);
            return true;
        }

        /// <summary>
        /// The candidate's stored size and hash are reused without rehashing;
        /// RestoreUnloadedNodeForContent has already checked that they still match the file on
        /// disk.
        /// </summary>
        internal bool TryToPreserveUnloadedContent(UpdateNode node)
        {
            int initTime = System.Environment.TickCount;
            FileLocalInfo preservedFileInfo = RestoreUnloadedNodeForContent(node);
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerPreservedCalcHash, initTime);

            if (preservedFileInfo == null)
                return false;

            Preserve(node, preservedFileInfo.Size, preservedFileInfo.Hash);
            return true;
        }

        /// <summary>
        /// Uses only the stored local info and hashes, without reading the file from disk.
        /// </summary>
        internal bool TryToPreservePreviousContent(UpdateNode node)
        {
            if (!HasSameContent(node.WkNode, node.TreeNode.RevInfo.Hash))
                return false;

            Preserve(node, node.WkNode.LocalInfo.Size, node.WkNode.LocalInfo.Hash);
            return true;
        }

        internal void PreserveRecreatedSymlink(UpdateNode node)
        {
            Preserve(node, node.WkNode.LocalInfo.Size, node.WkNode.LocalInfo.Hash);
        }

        /// <summary>
        /// Runs notification, disk adjustment, then the tree update, because the tree needs the
        /// timestamp returned by the disk step.
        /// </summary>
        void Preserve(UpdateNode node, long size, string hash)
        {
            XmlNotifier.XmlNotifyCreatedAndChangedUpdatedItems(
                mUpdateData.MessageManager, node);

            int initTime = System.Environment.TickCount;
            DateTime newTimestamp = PreserveOnDisk(node.TreeNode, node.Path);

            mUpdateData.WkTree.UpdateWorkspaceNode(node, new FileLocalInfo(newTimestamp, size, hash));

            // Clearing bMarkedAsRemoved undoes the unloaded flag that TryFreePath may have set on
            // this node.
            if (node.WkNode != null)
            {
                node.WkNode.bVisited = true;
                node.WkNode.bMarkedAsRemoved = false;
            }
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerPreservedFile, initTime);
        }

        /// <summary>
        /// Finds an unloaded file with the wanted hash, checks that it still exists and is
        /// unchanged since its stored local info, then moves it onto the target path. Any move
        /// failure is logged as a warning and yields null.
        /// </summary>
        FileLocalInfo RestoreUnloadedNodeForContent(UpdateNode node)
        {
            string parentDirectory = Path.GetDirectoryName(node.Path);

            WorkspaceTreeNode candidate = GetUnloadedCandidate(
                parentDirectory, node.TreeNode.RevInfo.Hash);

            if (candidate == null)
                return null;

            string candidatePath = Path.Combine(parentDirectory, candidate.Name);

            if (!BaseServices.FileExists(candidatePath))
                return null;

            if (ChangedFileChecker.IsChanged(candidate.LocalInfo, candidatePath, true))
                return null;

            try
            {
                BaseServices.MoveOnDisk(candidatePath, node.Path);
                return candidate.LocalInfo;
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "The content of the file {0} cannot be preserved from its current location {1} because of the error: {2}",
                    node.Path, candidatePath, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// If the directory itself was recorded as unloaded, its renamed location is searched and
        /// every child there counts as unloaded. Otherwise only children flagged bMarkedAsRemoved
        /// qualify. The first file with matching content is returned.
        /// </summary>
        WorkspaceTreeNode GetUnloadedCandidate(string directory, string expectedHash)
        {
            string renamedDir = mUpdateData.GetUnloaded(directory);
            bool bDirectoryRenamed = false;

            if (renamedDir != null)
            {
                directory = renamedDir;
                bDirectoryRenamed = true;
            }

            WorkspaceTreeNode unloadedDir = mUpdateData.WkTree.GetNodeForPath(directory);

            if (unloadedDir == null || !unloadedDir.HasChildren)
                return null;

            // The search runs over a copy of the children list.
            IList<WorkspaceTreeNode> wkChildren = new List<WorkspaceTreeNode>(unloadedDir.Children);

            foreach (WorkspaceTreeNode node in wkChildren)
            {
                if (!IsUnloaded(node, bDirectoryRenamed))
                    continue;

                if (IsDirectory(node))
                    continue;

                if (!HasSameContent(node, expectedHash))
                    continue;

                return node;
            }

            return null;
        }

        bool IsUnloaded(WorkspaceTreeNode node, bool bDirectoryRenamed)
        {
            return bDirectoryRenamed || node.bMarkedAsRemoved;
        }

        bool IsDirectory(WorkspaceTreeNode node)
        {
            // A node without revision info is treated as a directory and skipped.
            return node.RevInfo == null ||
                node.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        /// <summary>
        /// Matches the revision hash first, then the local hash when local info exists.
        /// </summary>
        bool HasSameContent(WorkspaceTreeNode node, string expectedHash)
        {
            if (node.RevInfo.Hash == expectedHash)
                return true;

            if (node.LocalInfo == null)
                return false;

            return node.LocalInfo.Hash == expectedHash;
        }

        /// <summary>
        /// Adjusts the file on disk for the revision and returns its new timestamp. A CmException
        /// becomes a report warning and the current UTC time is used instead, so preserving still
        /// completes.
        /// </summary>
        DateTime PreserveOnDisk(TreeNode node, string path)
        {
            try
            {
                bool bKeepWritable = mUpdateData.ReadOnlySetter.KeepWritable(path, node.RevInfo);

                return BaseServices.AdjustFile(
                    path,
                    node.RevInfo,
                    true,
                    node.ItemFSProtection,
                    bKeepWritable);
            }
            catch (CmException e)
            {
                mUpdateData.Report.AddErrorLine(BuildUpdateReport.Warning(e.Message, path, true));
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Symlinks are measured with their target separator kept as is; other files are hashed by
        /// content. The time spent is logged at debug level.
        /// </summary>
        void CalculateDataInfo(string path, EnumRevisionType type, out long size, out string hash)
        {
            int calcHashInitTime = System.Environment.TickCount;

            if (type == EnumRevisionType.enSymLink)
                BaseServices.Symlink.CalcInfoPreservingTargetSeparator(path, out size, out hash);
            else
                BaseServices.CalcFileInfo(path, out size, out hash);

            mLog.DebugFormat("Hashing {0} ms {1}",
                System.Environment.TickCount - calcHashInitTime, path);
        }

        readonly UpdateCommonData mUpdateData;

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
