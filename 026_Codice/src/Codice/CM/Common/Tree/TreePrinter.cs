/*
 * Writes a tree to the Trace output, one line per node in depth-first order. The root is indented
 * two spaces and each level adds four more. Nodes with revision info show their revision, item and
 * changeset ids; nodes without it are printed as xlinks.
 */
using System;
using System.Diagnostics;

namespace Codice.CM.Common.Tree
{
    public class TreePrinter
    {
        public static void PrintTree(string name, TreeNode tree)
        {
            Trace.WriteLine(name);

            Print(tree, 2, @"/");
        }

        static void Print(TreeNode tree, int level, string path)
        {
            // Joining and then collapsing "//" avoids doubled slashes. "/" plus an empty root name
            // gives "/", its child "src" gives "/src", and a grandchild "a.cs" gives "/src/a.cs".
            string nodePath = (String.Concat(path, '/', tree.Name)).Replace("//", "/");

            if (tree.RevInfo == null)
            {
                // Fields print as empty when no xlink or repository spec is found.
                Xlink xlink = GetXlink(tree);

                Trace.WriteLine(string.Format("{0}{1} xlink: {2} cset:{3} repname: {4}",
                    "".PadLeft(level),
                    nodePath,
                    xlink == null ? "" : xlink.GUID.ToString(),
                    xlink == null ? "" : xlink.ChangesetGuid.ToString(),
                    xlink != null && xlink.RepSpec != null ? xlink.RepSpec.Name : ""
                    ));
            }
            else
            {
                Trace.WriteLine(string.Format("{0}{1} revId: {2} itemId:{3} cset: {4}",
                    "".PadLeft(level),
                    nodePath,
                    tree.RevInfo.Id, tree.RevInfo.ItemId,
                    tree.RevInfo.Changeset));
            }

            if (tree.Children == null)
                return;

            foreach (TreeNode child in tree.Children)
                Print(child, level + 4, nodePath);
        }

        static Xlink GetXlink(TreeNode node)
        {
            // XlinkTreeNode is checked before ChangedNode; any other node type yields no xlink.
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                return XlinkTreeNode.GetXlink(node);
            }
            ChangedNode changedNode = node as ChangedNode;
            if (changedNode == null)
                return null;

            return changedNode.Xlink;
        }
    }
}
