/*
 * Holds the matching result, workspace and changed nodes for one level of the checkin walk. The
 * child finders are built on first lookup and cached. Clear drops both finders, and a later lookup
 * builds them again.
 */
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree.Checkin
{
    internal class CheckinNodes
    {
        internal CheckinNodes(TreeNode result, WorkspaceTreeNode wkNode, TreeChangedNode changed)
        {
            Result = result;
            WkNode = wkNode;
            Changed = changed;
        }

        /// <summary>
        /// Name lookups go through a finder built over WkNode's children on first use.
        /// </summary>
        internal WorkspaceTreeNode FindWkChild(string name)
        {
            if (mWksTreeFinder == null)
                mWksTreeFinder = new CachedWorkspaceTreeNodeFinder(WkNode);

            return mWksTreeFinder.FindChild(name);
        }

        /// <summary>
        /// Lookups go through a finder built over Changed's children on first use.
        /// </summary>
        internal TreeChangedNode FindChangedChild(TreeNode node)
        {
            if (mChangedNodeFinder == null)
                mChangedNodeFinder = new CachedTreeChangedNodeFinder(Changed);

            return mChangedNodeFinder.FindChildByName(node);
        }

        /// <summary>
        /// Can be called more than once; each finder's cache is cleared before the reference is
        /// dropped.
        /// </summary>
        internal void Clear()
        {
            if (mChangedNodeFinder != null)
            {
                mChangedNodeFinder.ClearCache();
                mChangedNodeFinder = null;
            }

            if (mWksTreeFinder == null)
                return;

            mWksTreeFinder.ClearCache();
            mWksTreeFinder = null;
        }

        internal TreeNode Result;
        internal WorkspaceTreeNode WkNode;
        internal TreeChangedNode Changed;

        CachedTreeChangedNodeFinder mChangedNodeFinder;
        CachedWorkspaceTreeNodeFinder mWksTreeFinder;
    }
}
