/*
 * Walks a TreeNode tree from TreeContent depth first and prints each node through NodePrinter,
 * taking siblings in name order. Repository info is looked up for each node by its cm path. Guids
 * come from a retriever that is initialized once with the tree content when the options ask for
 * guids. Xlink nodes are shown by their readable spec, and unresolved ones print as not loaded
 * without descending. When privates are requested, a container's disk listing is read before its
 * children print, the children's names are removed from it, and the remainder is printed as
 * private.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Ls
{
    internal class SelectorTreePrinter
    {
        internal SelectorTreePrinter(
            TreeContent treeContent,
            WorkspaceInfo wkInfo,
            NodePrinter nodePrinter,
            LsPrinterOptions printerOptions)
        {
            mTreeContent = treeContent;
            mWkInfo = wkInfo;
            mNodePrinter = nodePrinter;
            mPrinterOptions = printerOptions;
        }

        internal void Print(TreeNode root, string path, string cmPath)
        {
            // The retriever is initialized with the tree content and the starting cm path before
            // any node prints.
            if (LsPrinterParams.PrintGuids(mPrinterOptions))
                mRetriever.Init(mTreeContent, cmPath);

            // A directory root is walked under the name "."; a file root prints once, named after
            // the last part of its cm path.
            if (root.IsDirectory())
            {
                PrintNode(root, ".", path, cmPath);
                return;
            }

            RepositoryInfo repInfo = GetRepInfo(cmPath);

            // With the cm-path-only option, the cm path is displayed in place of the local path.
            mNodePrinter.PrintControlled(
                LsPrinterParams.PrintCmPathOnly(mPrinterOptions) ?
                    cmPath : path,
                MergePathOperations.GetName(cmPath),
                root.RevInfo,
                repInfo.GetRepSpec(),
                root.ItemFSProtection,
                GetGuid(repInfo, root.RevInfo),
                GetItemGuid(repInfo, root.RevInfo),
                null);
        }

        /// <summary>
        /// Orders siblings with string.Compare, which uses the current culture.
        /// </summary>
        internal class LsSelectorComparer : IComparer<TreeNode>
        {
            public int Compare(TreeNode x, TreeNode y)
            {
                return string.Compare(x.Name, y.Name);
            }
        }

        void PrintNode(
            TreeNode node,
            string name,
            string path,
            string cmPath)
        {
            RepositoryInfo repInfo = GetRepInfo(cmPath);

            string parentPath = path;
            // parentPath only changes what is displayed; disk listings and child paths keep using
            // the local path.
            if (LsPrinterParams.PrintCmPathOnly(mPrinterOptions)) { parentPath = cmPath; }

            if (XlinkTreeNode.IsXlinkNode(node))
            {
                name = GetXlinkChildName(node);
                // An unresolved xlink is printed with a null revision and repository, which
                // NodePrinter shows as NotLoaded. Its children and private files are skipped.
                if (IsUnresolvedXlink(node))
                {
                    mNodePrinter.PrintControlled(
                         parentPath,
                         name,
                         null,
                         null,
                         node.ItemFSProtection,
                         Guid.Empty,
                         Guid.Empty,
                         null);
                    return;
                }
            }

            mNodePrinter.PrintControlled(
                parentPath,
                name,
                node.RevInfo,
                repInfo.GetRepSpec(),
                node.ItemFSProtection,
                GetGuid(repInfo, node.RevInfo),
                GetItemGuid(repInfo, node.RevInfo),
                null);

            FsNodeList fsNodeList = null;
            bool printPrivates = LsPrinterParams.PrintPrivates(mPrinterOptions);

            // Only directories and xlink nodes have their on-disk listing read.
            if (printPrivates)
            {
                if (IsContainerNode(node))
                    fsNodeList = FsNodeList.Get(path);
            }

            bool bPrintRecurse = LsPrinterParams.PrintRecursive(mPrinterOptions);

            // For a leaf, leftover private files print only when recursion is on. A null list is
            // handled by PrintPrivateFsNodes.
            if (node.Children == null)
            {
                if (bPrintRecurse && printPrivates)
                    mNodePrinter.PrintPrivateFsNodes(path, fsNodeList);

                return;
            }

            // sort to make sure gets the filesystem path in the right order
            List<TreeNode> nodes = node.GetChildrenCopy();
            // Sorting works on a copy, so the node's own child list keeps its order.
            nodes.Sort(mLsSelectorComparer);

            foreach (TreeNode child in nodes)
            {
                // The child's cm path joins the parent cm path and the child name with a slash.
                // Its local path uses Path.Combine, so the two stay in step as the walk descends.
                string childCm = Codice.Client.Common.PathHelper.GetPathWithSlash(cmPath) + child.Name;

                string childPath = Path.Combine(path, child.Name);
                PrintNode(child, child.Name, childPath, childCm);

                // Removing the names of controlled children means only untracked disk entries
                // remain to be printed as private.
                if (printPrivates && fsNodeList != null)
                    fsNodeList.RemoveNode(child.Name);
            }

            // Here leftovers print after all controlled children whether or not recursion is on,
            // unlike the leaf case.
            if (printPrivates)
                mNodePrinter.PrintPrivateFsNodes(path, fsNodeList);
        }

        string GetXlinkChildName(TreeNode node)
        {
            ClientXlink xlink = XlinkTreeNode.GetXlink(node) as ClientXlink;
            if (xlink == null)
                return node.Name;

            return xlink.GetReadableSpec();
        }

        bool IsUnresolvedXlink(TreeNode node)
        {
            ClientXlink xlinkChild = XlinkTreeNode.GetXlink(node) as ClientXlink;
            if (xlinkChild == null)
                return false;

            return xlinkChild.IsUnresolved;
        }

        RepositoryInfo GetRepInfo(string cmPath)
        {
            return mTreeContent.GetRepositoryInfo(cmPath);
        }

        Guid GetGuid(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            // The revision id gives the revision guid; GetItemGuid below uses the item id instead.
            return mRetriever.GetGuid(repInfo, revInfo.Id);
        }

        Guid GetItemGuid(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return Guid.Empty;

            return mRetriever.GetGuid(repInfo, revInfo.ItemId);
        }

        bool IsContainerNode(TreeNode node)
        {
            // An xlink node counts as a container even when it is not a directory.
            return node.IsDirectory() || node is XlinkTreeNode;
        }

        WorkspaceInfo mWkInfo;
        NodePrinter mNodePrinter;
        LsPrinterOptions mPrinterOptions;
        TreeContent mTreeContent;

        LsSelectorComparer mLsSelectorComparer = new LsSelectorComparer();
        TreeContentGuidRetriever mRetriever = new TreeContentGuidRetriever();
    }
}
