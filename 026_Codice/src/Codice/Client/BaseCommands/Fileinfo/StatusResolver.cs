/*
 * Works out the local change status of workspace items from the workspace's internal change tree.
 * The first query takes a reader lock on the workspace tree and loads the tree, and the lock stays
 * held until Close. The caller must therefore call Close when done; after that, a new query locks
 * and loads again.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class StatusResolver
    {
        internal const string PRIVATE = "private";
        internal const string DELETED = "deleted";

        internal StatusResolver(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// An item not in the change tree is "controlled", and an added item is just "added".
        /// Otherwise checked-out and moved are joined by commas, and replaced or copied is appended
        /// last, with replaced winning over copied. For example, a checked-out, moved and copied
        /// node gives "checked-out,moved,copied".
        /// </summary>
        internal string GetStatusForControlledItem(string cmpath)
        {
            Initialize();

            TreeChangedNode node = TreeWalker.GetNodeForPath(cmpath, mChangedTree)
                as TreeChangedNode;

            if (node == null)
                return CONTROLLED;

            if (node.Added)
                return ADDED;

            string changeStatus = string.Empty;

            if (node.CheckedOut)
                changeStatus = ConcatStatus(changeStatus, CHECKEDOUT);

            if (node.Moved)
                changeStatus = ConcatStatus(changeStatus, MOVED);

            if (node.Replaced)
                return ConcatStatus(changeStatus, REPLACED);

            if (node.Copied)
                return ConcatStatus(changeStatus, COPIED);

            if (changeStatus == string.Empty)
                return CONTROLLED;

            return changeStatus;
        }

        /// <summary>
        /// Walks the path one name at a time through existing children; at the first name not found
        /// it searches the deleted children. Finding a deleted node at any level returns true, but
        /// revInfo is set only when that node is the last name. A path whose names all exist
        /// returns false. For "/a/b" the split gives "", "a", "b", so the walk starts at index 1.
        /// </summary>
        internal bool IsDeleted(string cmpath, out RevisionInfo revInfo)
        {
            Initialize();

            revInfo = null;

            if (mChangedTree == null || string.IsNullOrEmpty(cmpath))
                return false;

            // The root itself is never reported as deleted.
            if (cmpath == "/")
                return false;

            string[] nodes = cmpath.Split(new char[] { '/' });

            TreeChangedNode currentNode = mChangedTree;
            int i = 1;
            while (i < nodes.Length)
            {
                TreeChangedNode childNode = currentNode.GetChildByName(nodes[i])
                    as TreeChangedNode;

                if (childNode != null)
                {
                    currentNode = childNode;
                }
                else
                {
                    childNode = GetDeleteChild(nodes[i], currentNode);

                    if (childNode == null)
                        return false;

                    if (i == nodes.Length - 1)
                        revInfo = childNode.RevInfo;

                    return true;
                }

                i++;
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless initialized; otherwise releases the lock and drops the tree so the
        /// next query reloads it.
        /// </summary>
        internal void Close()
        {
            if (!mbInitialized)
                return;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            wkTreeHandler.ReleaseReaderLock(mWkInfo);

            mChangedTree = null;

            mbInitialized = false;
        }

        void Initialize()
        {
            if (mbInitialized)
                return;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            wkTreeHandler.AcquireReaderLock(mWkInfo);

            // If reading the tree throws, the lock taken above is released before rethrowing, so a
            // failed start leaves no lock held and mbInitialized stays false.
            try
            {
                mChangedTree = wkTreeHandler.UnsafeGetInternalChangesTree(mWkInfo);

                mbInitialized = true;
            }
            catch
            {
                wkTreeHandler.ReleaseReaderLock(mWkInfo);
                throw;
            }
        }

        string ConcatStatus(string total, string status)
        {
            if (string.IsNullOrEmpty(total))
                return status;

            return total + "," + status;
        }

        /// <summary>
        /// Only deleted children are considered, and names are compared through FSComparer rather
        /// than with exact string equality.
        /// </summary>
        TreeChangedNode GetDeleteChild(string name, TreeChangedNode node)
        {
            foreach (TreeChangedNode child in node.Children)
            {
                if (!child.Deleted)
                    continue;

                if (FSComparer.Get().IsSameName(name, child.Name))
                    return child;
            }

            return null;
        }

        bool mbInitialized;
        TreeChangedNode mChangedTree;

        readonly WorkspaceInfo mWkInfo;

        const string ADDED = "added";
        const string MOVED = "moved";
        const string COPIED = "copied";
        const string REPLACED = "replaced";
        const string CHECKEDOUT = "checked-out";
        const string CONTROLLED = "controlled";
    }
}
