/*
 * Fills the check-in data of each changed node in a change tree by matching it against what is on
 * disk, breadth-first from the root. FillCheckinInfo drives the walk with a queue. It resolves
 * each parent's client path once and reads that directory's entries once through the cached
 * reader. It then hands each child to the symlink, file or directory filler. Only directories that
 * have children are queued, so files and symlinks end the descent. For checked-out text files
 * covered by end-of-line conversion, the workspace's stored local hash decides whether the
 * revision's size and hash replace the values read from disk.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Unix;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.CheckIn
{
    internal static class CheckinInfoFiller
    {
        internal static void FillCheckinInfo(
            WorkspaceInfo wkInfo,
            TreeChangedNode chgTree,
            ICheckinChangedPathResolver chgPathResolver,
            FsReader cachedFsReader,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            // A null tree fills nothing; the root still gets directory data below even when it has
            // no children.
            if (chgTree == null)
                return;

            FillRootCheckinData(chgTree);

            if (!chgTree.HasChildren)
                return;

            // Built once per call and shared by every file in the walk.
            EolConversionFilter eolConversionFilter = EolConversionFilter.Build();

            Queue<TreeChangedNode> nodesToProcess = new Queue<TreeChangedNode>();
            nodesToProcess.Enqueue(chgTree);

            while (nodesToProcess.Count > 0)
            {
                TreeChangedNode chgNode = nodesToProcess.Dequeue();
                string chgNodePath = chgPathResolver.GetClientPath(chgNode);
                // Each parent's children are read once and keyed by name, so untransformed
                // children are found without a disk read per item.
                Dictionary<string, FsNode> childrenFsByName = cachedFsReader.GetNodesHashed(chgNodePath);

                foreach (TreeChangedNode childChg in chgNode.Children)
                {
                    // Deleted items and move sources are not looked up on disk; their CheckinData
                    // is left as it was.
                    if (childChg.Deleted || childChg.MovedSrc)
                        continue;

                    string childPath = GetChildPath(chgNodePath, childChg, chgPathResolver);
                    FsNode childFsNode = GetChildFsNode(childChg, childPath, childrenFsByName, cachedFsReader);

                    // Any other child not found on disk aborts the whole fill, with the child's
                    // path in the exception.
                    if (childFsNode.IsMissing)
                        throw new CmException("CMD_GENERIC_ITEMDOESNOTEXIST", childPath);

                    // The symlink test comes before the directory test, so a link is never treated
                    // as a directory and never descended into.
                    if (childFsNode.IsSymlink)
                    {
                        FillSymlinkCheckinData(childChg, childFsNode, childPath);
                        continue;
                    }

                    if (!childFsNode.IsDir)
                    {
                        FillFileCheckinData(childChg, childFsNode, childPath, wkInfo,
                            eolConversionFilter, wkTreeHandler);
                        continue;
                    }

                    FillDirCheckinData(childChg, childFsNode);

                    // Only directories with children are queued; an empty directory still got its
                    // data above.
                    if (!childChg.HasChildren)
                        continue;

                    nodesToProcess.Enqueue(childChg);
                }
            }
        }

        static string GetChildPath(string parentPath, TreeChangedNode childChg,
            ICheckinChangedPathResolver chgPathResolver)
        {
            // Transformed children may not sit under their parent's path, so the resolver computes
            // their path; otherwise parent "/wk/src" and name "a.cs" give "/wk/src/a.cs".
            return childChg.IsTransformed ?
                chgPathResolver.GetClientPath(childChg) :
                Path.Combine(parentPath, childChg.Name);
        }

        static FsNode GetChildFsNode(
            TreeChangedNode childChg, string childPath,
            Dictionary<string, FsNode> childrenFsByName, FsReader cachedFsReader)
        {
            // A transformed child is looked up by its full path rather than in the parent's
            // listing, matching how its path was built.
            return childChg.IsTransformed ?
                cachedFsReader.GetFsNodeFromPath(childPath) :
                cachedFsReader.FindFsNode(childrenFsByName, childChg.Name);
        }

        static void FillRootCheckinData(TreeChangedNode chgNode)
        {
            if (chgNode.CheckinData == null)
                chgNode.CheckinData = new ClientCheckinItemData();

            // The root is always typed as a directory with protection -1, whatever is on disk.
            chgNode.CheckinData.Type = EnumRevisionType.enDirectory;
            chgNode.CheckinData.ItemFSProtection = -1;
        }

        static void FillDirCheckinData(TreeChangedNode chgNode, FsNode fsNode)
        {
            if (chgNode.CheckinData == null)
                chgNode.CheckinData = new ClientCheckinItemData();

            // Xlinked nodes are recorded as directories; other directories keep their revision's
            // type.
            chgNode.CheckinData.Type = chgNode.Xlinked ?
                EnumRevisionType.enDirectory :
                chgNode.RevInfo.Type;

            chgNode.CheckinData.ItemFSProtection = GetItemFsProtection(chgNode, fsNode);
        }

        static void FillSymlinkCheckinData(
            TreeChangedNode chgNode,
            FsNode fsNode,
            string path)
        {
            mPerformanceLog.DebugFormat(
                "CheckItemSymLink identified symlink {0}", path);

            if (chgNode.CheckinData == null)
                chgNode.CheckinData = new ClientCheckinItemData();

            // The cast requires any existing CheckinData to be a ClientCheckinItemData; another
            // type throws InvalidCastException.
            ClientCheckinItemData fileCheckinData = (ClientCheckinItemData)chgNode.CheckinData;

            fileCheckinData.Type = EnumRevisionType.enSymLink;
            fileCheckinData.bFile = true;
            fileCheckinData.bLink = true;

            // Size and hash are computed from the link at path and written straight into the
            // check-in fields through the out parameters.
            BaseServices.Symlink.CalcInfoAndFixTargetSeparator(
                path, out fileCheckinData.Size, out fileCheckinData.Hash);

            fileCheckinData.UtcLocalFileTimeTicks = (ulong)fsNode.LastModifiedUtc.Ticks;
        }

        static void FillFileCheckinData(
            TreeChangedNode chgNode,
            FsNode fsNode,
            string path,
            WorkspaceInfo wkInfo,
            EolConversionFilter eolConversionFilter,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            if (chgNode.CheckinData == null)
                chgNode.CheckinData = new ClientCheckinItemData();

            ClientCheckinItemData fileCheckinData = (ClientCheckinItemData)chgNode.CheckinData;

            fileCheckinData.Type = chgNode.RevInfo.Type;
            fileCheckinData.bFile = true;

            // A node that is not checked out takes no disk data: a copied one takes size, hash and
            // protection from its revision and node, and any other node keeps its earlier size and
            // hash.
            if (!chgNode.CheckedOut)
            {
                if (!chgNode.Copied)
                    return;

                fileCheckinData.Size = chgNode.RevInfo.Size;
                fileCheckinData.Hash = chgNode.RevInfo.Hash;
                fileCheckinData.ItemFSProtection = chgNode.ItemFSProtection;

                return;
            }

            // A checked-out file takes protection, timestamp and size from disk.
            fileCheckinData.ItemFSProtection = GetItemFsProtection(chgNode, fsNode);
            fileCheckinData.UtcLocalFileTimeTicks = (ulong)fsNode.LastModifiedUtc.Ticks;
            fileCheckinData.Size = fsNode.Size;

            // Added files get no hash here; only existing items are hashed.
            if (chgNode.Added)
                return;

            fileCheckinData.Hash = BaseServices.CalcFileHashCode(path);

            // Only text files whose extension has an end-of-line conversion go on to the workspace
            // comparison.
            if (fileCheckinData.Type != EnumRevisionType.enTextFile)
                return;

            if (eolConversionFilter.GetEolConversionForExtension(path) == EolConversion.None)
                return;

            FileLocalInfo localFileInfo = GetWorkspaceLocalInfo(wkInfo, path, wkTreeHandler);

            // If the workspace has no stored info, or its stored hash differs from the disk hash,
            // the disk values stand.
            if (localFileInfo == null || localFileInfo.Hash != fileCheckinData.Hash)
                return;

            // The disk content matches the recorded local hash, so the revision's size and hash
            // replace the disk values.
            fileCheckinData.Size = chgNode.RevInfo.Size;
            fileCheckinData.Hash = chgNode.RevInfo.Hash;
        }

        static FileLocalInfo GetWorkspaceLocalInfo(
            WorkspaceInfo wkInfo, string path, IWorkspaceTreeHandler wkTreeHandler)
        {
            WorkspaceTreeNode node = wkTreeHandler.GetWorkspaceTree(wkInfo, path, false);
            return node == null ? null : node.LocalInfo;
        }

        static int GetItemFsProtection(TreeChangedNode chgNode, FsNode fsNode)
        {
            // On Windows the protection comes from the change node and fsNode is ignored;
            // elsewhere it is derived from the file system protection bits.
            if (PlatformIdentifier.IsWindows())
                return chgNode.ItemFSProtection;

            return UnixBaseServices.GetItemFSProtection(fsNode.Protection);
        }

        static readonly ILog mPerformanceLog = LogManager.GetLogger("Performance");
    }
}
