/*
 * Presents a file-system node as a configuration tree node: the name and size go to the base
 * constructor, while directory and timestamp queries are read live from the stored node.
 */
using System;

using Codice.Client.Commands;

namespace Codice.Client.Common.GameUI
{
    public class PrivateConfigurationTreeNode : ConfigurationTreeNode
    {
        public override bool IsDirectory { get { return mFsNode.IsDir; } }
        public override DateTime Timestamp { get { return mFsNode.LastModifiedUtc; } }
        /// <summary>
        /// Stored as given, with no check for null.
        /// </summary>
        internal string ParentPath { get { return mParentPath; } }

        public PrivateConfigurationTreeNode(MountPoint mount, FsNode node, string parentPath)
            : base (node.Name, mount, true, node.Size)
        {
            mFsNode = node;
            mParentPath = parentPath;
        }

        FsNode mFsNode;
        string mParentPath;
    }
}
