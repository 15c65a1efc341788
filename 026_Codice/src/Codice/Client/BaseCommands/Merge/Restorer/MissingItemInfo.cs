/*
 * Record of one missing item: its tree node, its workspace path and its parent's item id. The
 * parent id is null for the base root and for an xlink's content root. IsXlink tests the node
 * type.
 */
using System.Diagnostics;

using Codice.CM.Common.Tree;


namespace Codice.Client.BaseCommands.Merge.Restorer
{
    [DebuggerDisplay("Path: {mPath}")]
    public class MissingItemInfo
    {
        public TreeNode Node { get { return mNode; } }
        public object ParentItemId { get { return mParentItemId; } }
        public string Path { get { return mPath; } }

        internal MissingItemInfo(TreeNode node, string path, object parentItem)
        {
            mNode = node;
            mPath = path;
            mParentItemId = parentItem;
        }

        internal bool IsXlink()
        {
            return XlinkTreeNode.IsXlinkNode(mNode);
        }

        TreeNode mNode;
        object mParentItemId;
        string mPath;
    }
}
