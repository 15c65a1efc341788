/*
 * Lists a workspace path by combining the workspace tree, which supplies controlled items, with
 * the filesystem, which supplies private ones. Print treats a null root as a path that is not
 * controlled and lists it as private; otherwise it lists it as controlled. When the item is a
 * symlink printed as its target, listing continues from the returned path, whose tree is fetched
 * from the tree handler. In a controlled directory, children print in name order and are matched
 * against the disk listing, and disk entries left over print as private. Recursion then descends
 * into both groups. Transformer rules are loaded lazily, once per instance.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.TransformerRule;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.BaseCommands.Ls
{
    internal class WorkspaceTreePrinter
    {
        // do not remove!!! we have to sort the items. Otherwise
        // the local path we calculate (c:/Folder/child) may not match
        // if we process Folder before Folder/Child (so the path calculation
        // would fail miserably)
        private class LsTreeComparer : IComparer<WorkspaceTreeNode>
        {
            public int Compare(WorkspaceTreeNode x, WorkspaceTreeNode y)
            {
                return string.Compare(x.Name, y.Name);
            }
        }

        internal WorkspaceTreePrinter(
            WorkspaceInfo wkInfo,
            NodePrinter nodePrinter,
            LsPrinterOptions printerOptions)
        {
            mWkInfo = wkInfo;
            mNodePrinter = nodePrinter;
            mPrinterOptions = printerOptions;
        }

        internal void Print(WorkspaceTreeNode root, string path)
        {
            // The retriever is initialized from the root tree before any guid is requested.
            if (LsPrinterParams.PrintGuids(mPrinterOptions)) { mRetriever.Init(root); }

            string name = ".";
            string target;
            FsNode fsNode = mFsReader.GetFsNodeFromPath(path);
            bool bRecurse = LsPrinterParams.PrintRecursive(mPrinterOptions);

            if (root == null)
            {
                // A path with no tree node that is also missing on disk raises ITEM_NOT_FOUND.
                if (fsNode.IsMissing)
                    throw new CmException("ITEM_NOT_FOUND", path);

                // A directory keeps the name "."; a file is shown by its own name.
                if (!fsNode.IsDir)
                    name = fsNode.Name;

                target = PrintPrivateItem(path, name, fsNode);
                // A returned path that differs from path means a symlink was printed as its
                // target, and listing continues from that target.
                if (target != path)
                {
                    PrintTargetChildren(target);
                    return;
                }

                PrintPrivates(path, fsNode, bRecurse);
                return;
            }

            // A controlled item that is not a directory is named after the last part of its path.
            if(root.RevInfo.Type != EnumRevisionType.enDirectory)
                name = Path.GetFileName(path);

            target = PrintControlledItem(path, root, name, fsNode);
            if (target != path)
            {
                PrintTargetChildren(target);
                return;
            }

            PrintControlleds(target, root, bRecurse);
        }

        void PrintTargetChildren(string targetPath)
        {
            // The target's tree is fetched afresh from the tree handler; with no tree node, the
            // target is listed as private.
            WorkspaceTreeNode targetNode =
                mTreeHandler.GetWorkspaceTree(targetPath);

            FsNode fsTargetNode = mFsReader.GetFsNodeFromPath(targetPath);

            bool bRecurse = LsPrinterParams.PrintRecursive(mPrinterOptions);

            if (targetNode == null)
            {
                PrintPrivates(targetPath, fsTargetNode, bRecurse);
                return;
            }

            PrintControlleds(targetPath, targetNode, bRecurse);
        }

        void PrintControlleds(
            string path,
            WorkspaceTreeNode node,
            bool bRecurse)
        {
            // Non-directories have no children to list.
            if (node.RevInfo.Type != EnumRevisionType.enDirectory)
                return;

            FsNodeList fsNodeList = FsNodeList.Get(path);
            // Children are copied into a new list so that sorting leaves the node untouched.
            List<WorkspaceTreeNode> changedChildren = (node == null || node.Children == null) ?
                new List<WorkspaceTreeNode>() : new List<WorkspaceTreeNode>(node.Children);

            // do not remove!!! we have to sort the items. Otherwise
            // the local path we calculate (c:/Folder/child) may not match
            // if we process Folder before Folder/Child (so the path calculation
            // would fail miserably)
            changedChildren.Sort(mLsTreeComparer);

            foreach (WorkspaceTreeNode changedChild in changedChildren)
            {
                WorkspaceTreeNode child = changedChild;

                string currPath = Path.Combine(path, child.Name);
                FsNode fsChildNode = fsNodeList.FindNode(child.Name);

                // Xlink children are displayed by their readable spec, but their paths still use
                // child.Name.
                string modifiedChildName = GetModifiedChildName(child);

                PrintControlledItem(currPath, child, modifiedChildName, fsChildNode);

                // After this loop the disk list holds only entries with no controlled counterpart.
                fsNodeList.RemoveNode(child.Name);
            }

            foreach (FsNode fsNode in fsNodeList.Get())
            {
                FsNode privateFsChildNode = (fsNode);
                string currPath = Path.Combine(path, privateFsChildNode.Name);

                PrintPrivateItem(currPath, privateFsChildNode.Name, privateFsChildNode);
            }

            // A directory's own entries all print before any descent, so output is grouped per
            // directory. Controlled subtrees follow first, then private ones.
            if (!bRecurse)
                return;

            foreach (WorkspaceTreeNode child in changedChildren)
            {
                WorkspaceTreeNode changedNodeChild = (child);
                string currPath = Path.Combine(path, changedNodeChild.Name);

                PrintControlleds(currPath, changedNodeChild, bRecurse);
            }

            if (fsNodeList == null)
                return;

            foreach (FsNode fsNode in fsNodeList.Get())
            {
                FsNode fsChildNode = (fsNode);
                string currPath = Path.Combine(path, fsChildNode.Name);

                PrintPrivates(currPath, fsChildNode, bRecurse);
            }
        }

        string GetModifiedChildName(WorkspaceTreeNode child)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(child))
                return GetXlinkChildName(child);

            return child.Name;
        }

        /// <summary>
        /// Only directories are listed. The node list is read once and reused for both the printing
        /// pass and the recursion pass.
        /// </summary>
        void PrintPrivates(
            string path,
            FsNode root,
            bool bRecursive)
        {
            if (!root.IsDir)
                return;

            IList<FsNode> fsNodes = mFsReader.GetNodes(path);
            if (fsNodes == null || fsNodes.Count == 0)
                return;

            foreach (FsNode fsNode in fsNodes)
            {
                FsNode newFsChild = (fsNode);
                string currPath = Path.Combine(path, newFsChild.Name);

                PrintPrivateItem(currPath, newFsChild.Name, newFsChild);
            }

            if (!bRecursive)
                return;

            foreach (FsNode fsNode in fsNodes)
            {
                FsNode newFsChild = (fsNode);
                string currPath = Path.Combine(path, newFsChild.Name);

                PrintPrivates(currPath, newFsChild, bRecursive);
            }
        }

        string PrintPrivateItem(
            string path,
            string name,
            FsNode fsNode)
        {
            // Symlinks go through resolution and may return a different path; any other item
            // returns its own path.
            if (fsNode.IsSymlink)
                return PrintSymlink(null, path, name, fsNode);

            mNodePrinter.PrintPrivate(path, name, fsNode);
            return path;
        }

        string PrintControlledItem(
            string path,
            WorkspaceTreeNode node,
            string name,
            FsNode fsNode)
        {
            // The workspace root itself is never treated as a symlink, so it always prints as a
            // controlled item.
            if (fsNode.IsSymlink &&
                !PathHelper.IsSamePath(path, mWkInfo.ClientPath))
                return PrintSymlink(node, path, name, fsNode);

            mNodePrinter.PrintControlled(
                path,
                name,
                node.RevInfo,
                node.RepSpec,
                fsNode.Protection,
                GetGuid(node.RepSpec, node.RevInfo),
                GetItemGuid(node.RepSpec, node.RevInfo),
                GetTransformationRule(node));
            return path;
        }

        string PrintSymlink(WorkspaceTreeNode node, string path, string name, FsNode fsNode)
        {
            RevisionInfo revInfo = null;
            RepositorySpec repSpec = null;

            if (node != null)
            {
                revInfo = node.RevInfo;
                repSpec = node.RepSpec;
            }

            string target;
            string finalPath;
            WorkspaceTreeNode targetNode = null;

            // The tree lookup happens only when the link resolves; otherwise targetNode stays
            // null.
            if (Platform.TryGetSymlinkTargetAndResolveFinalPath(path, out target, out finalPath))
                targetNode = mTreeHandler.GetWorkspaceTree(finalPath);

            string newPath = mNodePrinter.PrintSymlink(
                path, name, fsNode, targetNode, finalPath, target, revInfo, repSpec);

            return newPath;
        }

        string GetXlinkChildName(WorkspaceTreeNode node)
        {
            ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(node);
            if (xlink == null)
                return node.Name;

            return xlink.GetReadableSpec();
        }

        /// <summary>
        /// Matches on the node's transformed mount id and item id. The first matching rule wins,
        /// and null means no rule applies.
        /// </summary>
        TransformerRule GetTransformationRule(WorkspaceTreeNode node)
        {
            MountPointId mountId =
                TransformedWorkspaceTreeNode.GetTransformedMountId(node);

            foreach (ExtendedTransformerRule extendedRule in Rules)
            {
                if (!extendedRule.MountId.Equals(mountId))
                    continue;

                if ((long)extendedRule.ItemId != node.RevInfo.ItemId)
                    continue;

                return extendedRule.Rule;
            }

            return null;
        }

        /// <summary>
        /// Fetched on first use. A null result becomes an empty list so the handler is not asked
        /// again.
        /// </summary>
        IList<ExtendedTransformerRule> Rules
        {
            get
            {
                if (mRules == null)
                {
                    mRules = mTreeHandler.GetTransformerRules(mWkInfo)
                        ?? new List<ExtendedTransformerRule>();
                }

                return mRules;
            }
        }

        Guid GetGuid(RepositorySpec spec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(spec, revInfo.Id);
        }

        Guid GetItemGuid(RepositorySpec spec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(spec, revInfo.ItemId);
        }

        WorkspaceInfo mWkInfo;
        NodePrinter mNodePrinter;
        LsPrinterOptions mPrinterOptions;

        FsReader mFsReader = new FsReader();
        WorkspaceTreeGuidRetriever mRetriever = new WorkspaceTreeGuidRetriever();
        /// <summary>
        /// The tree handler is taken from the connection when the printer is constructed.
        /// </summary>
        IWorkspaceTreeHandler mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

        IList<ExtendedTransformerRule> mRules = null;

        /// <summary>
        /// A single static comparer is shared by every instance.
        /// </summary>
        static IComparer<WorkspaceTreeNode> mLsTreeComparer = new LsTreeComparer();
    }
}
