namespace Codice.CM.Common.Tree
{
    /// <summary>
    /// Finds a node of a tree by its cm path ("/dir/file"), going down one name at a time from
    /// the root. The root's own path is "/".
    /// </summary>
    public static class TreeWalker
    {
        /// <summary>
        /// Null when a name on the path has no node.
        /// </summary>
        public static TreeNode GetNodeForPath(string cmPath, TreeNode root)
        {
            if (root == null || cmPath == null)
                return null;

            TreeNode current = root;

            foreach (string name in cmPath.Split(InternalNames.CMSeparator))
            {
                if (name.Length == 0)
                    continue;

                current = current.GetChildByName(name);

                if (current == null)
                    return null;
            }

            return current;
        }
    }
}
