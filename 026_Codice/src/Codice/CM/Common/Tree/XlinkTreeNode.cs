/*
 * A TreeNode that stands for an xlink. It takes its name from the Xlink and its item id from the
 * xlink GUID, and it always reports that it is not a directory. Renaming the node renames the
 * Xlink too, and the static helpers test for or extract the xlink from any TreeNode.
 */
using System;

namespace Codice.CM.Common.Tree
{
    [Serializable]
    public class XlinkTreeNode : TreeNode
    {
        public XlinkTreeNode(TreeNode node, Xlink xlink)
            : base(xlink.Name, node.RevInfo, node.ItemFSProtection)
        {
            ProtectedSetChildren(this, node, false);

            mXlink = xlink;
        }

        public Xlink Xlink { get { return mXlink; } }

        public override object ItemId
        {
            get { return mXlink.GUID; }
        }

        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; mXlink.Name = value; }
        }

        public override bool IsDirectory()
        {
            return false;
        }

        /// <summary>
        /// mXlink is assigned before Name so that the Name setter writes into the new xlink rather
        /// than the old one.
        /// </summary>
        public void UpdateXlink(Xlink xlink)
        {
            mXlink = xlink;
            Name = xlink.Name;
        }

        public static bool IsXlinkNode(TreeNode node)
        {
            return node is XlinkTreeNode;
        }

        public static Xlink GetXlink(TreeNode node)
        {
            XlinkTreeNode xlinkNode = node as XlinkTreeNode;
            if (xlinkNode == null)
                return null;

            return xlinkNode.Xlink;
        }

        Xlink mXlink;
    }
}
