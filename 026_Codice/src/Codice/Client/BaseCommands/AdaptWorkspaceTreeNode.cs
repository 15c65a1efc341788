/*
 * Adapts a workspace tree handler and its WorkspaceInfo to the IAdaptTreeNode interface that
 * ControlledChangesSearcher uses, so that searcher can walk WorkspaceTreeNode trees. Each explicit
 * interface member either reads a property of the node it is given or forwards to the stored
 * handler or to the SearchChanges and XlinkWorkspaceTreeNode helpers. The handler and workspace
 * are fixed in the constructor and shared by every call, including reader lock acquire and
 * release.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using System.Collections.Generic;
namespace Codice.Client.BaseCommands
{
    public class AdaptWorkspaceTreeNode :
    ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
    {
        public AdaptWorkspaceTreeNode(WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
        }
        TreeChangedNode ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetChangedTreeForPath(string path)
        {
            // Delegates to SearchChanges with the stored workspace and handler; the result for a
            // path comes from that helper, not from any state kept here.
            return SearchChanges.GetTreeChangedNode(
                mWkInfo, path, mTreeHandler);
        }
        List<WorkspaceTreeNode> ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetChildren(Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            // Copies the children into a new list, so a caller that adds or removes entries does
            // not alter the node's own collection; the node must be non-null.
            return new List<WorkspaceTreeNode>(node.Children);
        }
        Codice.Client.Common.FsNode ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetFsNode(
                Codice.Client.Commands.ChangeTypes changeTypes,
                Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            return Codice.Client.Common.FsNode.Missing;
        }
        FileLocalInfo ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetFileLocalInfo(
                Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            // A null node yields null instead of throwing; GetRevisionInfo follows the same rule,
            // while GetName and GetChildren dereference the node directly.
            if (node == null)
                return null;

            return node.LocalInfo;
        }
        MountPointWithPath ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetMountPointForPath(string path,
                Codice.Client.Commands.Tree.TreeChangedNode chgNode,
                Codice.Client.Commands.WkTree.WorkspaceTreeNode wkNode,
                MountPointWithPath parentMount)
        {
            return SearchChanges.GetMountPoint(
                path, chgNode, wkNode, parentMount, mTreeHandler, mWkInfo);
        }
        string ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetName(Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            return node.Name;
        }
        RevisionInfo ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetRevisionInfo(Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            if (node == null)
                return null;

            return node.RevInfo;
        }
        WorkspaceTreeNode ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetTreeForPath(string path, bool bRecurse)
        {
            return mTreeHandler.UnsafeGetInternalWorkspaceTreeNode(mWkInfo, path);
        }
        Codice.Client.Commands.Xlinks.ClientXlink ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .GetXlink(Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            return XlinkWorkspaceTreeNode.GetXlink(node);
        }
        bool ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .HasChildren(Codice.Client.Commands.WkTree.WorkspaceTreeNode node)
        {
            return SearchChanges.HasChildren(node);
        }
        void ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .AcquireReaderLock()
        {
            // Both lock members pass the stored workspace, so an acquire and its release refer to
            // the same workspace.
            mTreeHandler.AcquireReaderLock(mWkInfo);
        }
        void ControlledChangesSearcher<WorkspaceTreeNode>.IAdaptTreeNode
            .ReleaseReaderLock()
        {
            mTreeHandler.ReleaseReaderLock(mWkInfo);
        }

        /// <summary>
        /// Set once in the constructor and read by every interface member; readonly keeps an
        /// instance bound to one handler and workspace.
        /// </summary>
        readonly Codice.Client.Commands.IWorkspaceTreeHandler mTreeHandler;
        readonly WorkspaceInfo mWkInfo;
    }
}
