/*
 * Fills the check-in data of a changed tree from the local disk by walking it breadth-first from
 * the workspace root. A queue pairs each changed node with its disk path. Each queued directory is
 * listed once into a lookup by name, and every live child is matched against that listing to set
 * its type, protection, timestamp, size and hash. When errors are ignored, a failure is added to
 * the error list and the failing subtree or child is pruned from the tree; otherwise the failure
 * propagates. The root only gets directory data and is never read from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Unix;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.GameUI.Checkin;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin.FsFillers
{
    public static class LocalFsFiller
    {
        /// <summary>
        /// Every return gives true. With bIgnoreErrors false, a read error throws instead. With it
        /// true, errors are added to ignoredErrors and the tree is trimmed in place.
        /// </summary>
        public static bool FillFsInfo(
            WorkspaceInfo wkInfo,
            TreeChangedNode chgTree,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors)
        {
            // One reader serves every directory listing and every child lookup of the walk.
            FsReader fsReader = new FsReader();

            // The root gets its data before the early return, so a tree with no children still
            // ends up with check-in data.
            FillCheckinDataForRoot(chgTree);

            if (!chgTree.HasChildren)
                return true;

            Queue<NodeWithPath> chgQueue = new Queue<NodeWithPath>();

            // The root node maps to the workspace client path, and each child's path is built from
            // its parent's with Path.Combine.
            chgQueue.Enqueue(new NodeWithPath(
                wkInfo.ClientPath, chgTree));

            while (chgQueue.Count > 0)
            {
                NodeWithPath nodeInfo = chgQueue.Dequeue();

                Dictionary<string, FsNode> fsChildrenHashed;
                // If the directory cannot be listed and errors are ignored, none of its changed
                // children can be filled, so all of them are dropped and the walk moves on.
                if (!TryGetFsNodesHashed(
                        nodeInfo.Path, bIgnoreErrors, ignoredErrors,
                        fsReader, out fsChildrenHashed))
                {
                    nodeInfo.ChgNode.ClearChildren();
                    continue;
                }

                // Going from last to first keeps the indices of children not yet visited stable
                // when RemoveChildAt drops the current one.
                for (int i = nodeInfo.ChgNode.ChildrenCount - 1;
                     i >= 0; i--)
                {
                    TreeChangedNode chgChild =
                        nodeInfo.ChgNode.GetChildAt(i);

                    // Deleted children and the sources of moves get no data here and are not
                    // looked up on disk.
                    if (chgChild.Deleted || chgChild.MovedSrc)
                        continue;

                    string chgChildPath =
                        Path.Combine(nodeInfo.Path, chgChild.Name);

                    FsNode fsChildNode = fsReader.FindFsNode(
                        fsChildrenHashed, chgChild.Name);

                    // A child that fails is removed together with its subtree, so it is never
                    // queued.
                    if (!TryFillCheckinData(
                            chgChildPath, fsChildNode, chgChild,
                            bIgnoreErrors, ignoredErrors))
                    {
                        nodeInfo.ChgNode.RemoveChildAt(i);
                        continue;
                    }

                    // Only children that still have changed descendants are queued; a changed file
                    // leaf stops here.
                    if (!chgChild.HasChildren)
                        continue;

                    chgQueue.Enqueue(new NodeWithPath(chgChildPath, chgChild));
                }
            }

            return true;
        }

        /// <summary>
        /// Pairs a changed node with its disk path for the queue.
        /// </summary>
        class NodeWithPath
        {
            internal string Path;
            internal TreeChangedNode ChgNode;

            internal NodeWithPath(string path, TreeChangedNode chgNode)
            {
                Path = path;
                ChgNode = chgNode;
            }
        }

        /// <summary>
        /// Lists the directory at path into a dictionary keyed by child name. On an ignored
        /// failure, the error is logged against path combined with "*", which covers every entry of
        /// that directory.
        /// </summary>
        static bool TryGetFsNodesHashed(
            string path, bool bIgnoreErrors, List<ItemError> ignoredErrors,
            FsReader fsReader, out Dictionary<string, FsNode> fsChildren)
        {
            try
            {
                fsChildren = fsReader.GetNodesHashed(path);
                return true;
            }
            catch (Exception ex)
            {
                if (!bIgnoreErrors)
                    throw;

                ignoredErrors.Add(
                    new ItemError(
                        Path.Combine(path, "*"),
                        ex));

                fsChildren = null;
                return false;
            }
        }

        /// <summary>
        /// The root is always a directory and gets protection -1, the same value
        /// GetItemFsProtection treats as no protection read from disk.
        /// </summary>
        static void FillCheckinDataForRoot(TreeChangedNode chgNode)
        {
            chgNode.CheckinData = new GameUICheckinItemData();
            chgNode.CheckinData.Type =
                Codice.CM.Common.EnumRevisionType.enDirectory;
            chgNode.CheckinData.ItemFSProtection = -1;
        }

        /// <summary>
        /// Attaches a fresh data object to one child and fills fields according to the node's
        /// state. It returns false only after logging an ignored error.
        /// </summary>
        static bool TryFillCheckinData(
            string path, FsNode fsNode, TreeChangedNode chgNode,
            bool bIgnoreErrors, List<ItemError> ignoredErrors)
        {
            try
            {
                // A changed item missing from disk is turned into an exception, so it goes through
                // the same ignore-or-throw handling as other errors.
                if (fsNode.IsMissing)
                    throw new NotSupportedException(
                        string.Format("The changed {0} is not on disk", path));

                GameUICheckinItemData chgNodeCheckinData =
                    new GameUICheckinItemData();

                // The object is attached before the checks below, so a node without RevInfo keeps
                // an empty data object.
                chgNode.CheckinData = chgNodeCheckinData;

                if (chgNode.RevInfo == null)
                    return true;

                chgNodeCheckinData.Type = chgNode.RevInfo.Type;

                // Directories need only their type and protection.
                if (chgNode.RevInfo.Type == EnumRevisionType.enDirectory)
                {
                    chgNodeCheckinData.ItemFSProtection =
                        GetItemFsProtection(chgNode, fsNode);

                    return true;
                }

                // A node that is neither checked out nor copied gets only its type; nothing else
                // is read from disk for it.
                if (!chgNode.CheckedOut)
                {
                    if (!chgNode.Copied)
                        return true;

                    //Copied changes already contains the hash and the size
                    chgNodeCheckinData.Hash = chgNode.RevInfo.Hash;
                    chgNodeCheckinData.Size = chgNode.RevInfo.Size;
                    chgNodeCheckinData.ItemFSProtection =
                        chgNode.ItemFSProtection;

                    return true;
                }

                // Checked-out items get their protection and last write time from disk; size and
                // hash follow below.
                chgNodeCheckinData.ItemFSProtection =
                    GetItemFsProtection(chgNode, fsNode);

                chgNodeCheckinData.LocalTimeUtc =
                    fsNode.LastModifiedUtc;

                // For a symlink, size and hash come from Symlink.CalcInfoAndFixTargetSeparator on
                // the link path, and the plain file size branch is skipped.
                if (fsNode.IsSymlink)
                {
                    BaseServices.Symlink.CalcInfoAndFixTargetSeparator(
                        path,
                        out chgNodeCheckinData.Size,
                        out chgNodeCheckinData.Hash);
                    return true;
                }

                chgNodeCheckinData.Size = fsNode.Size;

                // Added files get a size but no hash here.
                if (chgNode.Added)
                    return true;

                // Any other checked-out file has its hash computed from its contents at path.
                chgNodeCheckinData.Hash = BaseServices.CalcFileHashCode(path);

                return true;
            }
            catch (Exception ex)
            {
                if (!bIgnoreErrors)
                    throw;

                ignoredErrors.Add(new ItemError(path, ex));
                return false;
            }
        }

        /// <summary>
        /// A disk protection of -1 means none was read, so the node's stored value is kept. For
        /// example, disk -1 with a stored 5 yields 5; any other disk value is converted through
        /// UnixBaseServices.
        /// </summary>
        static int GetItemFsProtection(TreeChangedNode chgNode, FsNode fsNode)
        {
            return fsNode.Protection == -1 ?
                chgNode.ItemFSProtection :
                UnixBaseServices.GetItemFSProtection(fsNode.Protection);
        }
    }
}
