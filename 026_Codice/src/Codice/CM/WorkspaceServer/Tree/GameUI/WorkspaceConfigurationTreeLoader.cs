/*
 * Builds a configuration tree that mirrors one workspace tree node and, if asked, everything below
 * it, while holding the workspace tree's reader lock. GetLocalConfigurationTree finds the internal
 * node for a workspace path and its mount point, then passes them to BuildConfigurationTree.
 * BuildConfigurationTree walks the source tree breadth-first with two queues that move in step, so
 * each source node it takes out is paired with the result node copied from it. AddChild copies a
 * single child and picks its mount point, creating a new one when the child is an xlink.
 */
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    public static class WorkspaceConfigurationTreeLoader
    {
        public static Codice.Client.Common.GameUI.ConfigurationTreeNode GetLocalConfigurationTree(Codice.CM.Common.WorkspaceInfo wkInfo, string wkPath, bool bRecurse)
        {
            Codice.CM.Common.CmAssert.CheckForNullParams(new object[] { wkPath, wkInfo });

            WorkspaceTree workspaceTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            // The reader lock covers every Unsafe* read and the whole copy; the finally releases
            // it on the early null return, on a normal return and on any exception.
            workspaceTree.AcquireReaderLock();
            try
            {
                var internalNode = workspaceTree.UnsafeGetInternalNode(wkPath);
                // A path that is not in the tree gives null rather than an error.
                if (internalNode == null)
                    return null;

                var mount = workspaceTree.UnsafeGetMountPointFromInternalNode(internalNode);

                // The workspace root is named with the full client path; every other node keeps
                // its own short name.
                string nodeName = Codice.Client.Common.PathHelper.IsSamePath(wkInfo.ClientPath, wkPath) ?
                    wkInfo.ClientPath : internalNode.Name;

                return BuildConfigurationTree(mount, nodeName, internalNode, bRecurse);
            }
            finally
            {
                workspaceTree.ReleaseReaderLock();
            }
        }

        static Codice.Client.Common.GameUI.ConfigurationTreeNode BuildConfigurationTree(Codice.Client.Commands.MountPoint mount,
                                                                                        string name,
                                                                                        Codice.Client.Commands.WkTree.WorkspaceTreeNode wkTree,
                                                                                        bool bRecurse)
        {
            Codice.Client.Common.GameUI.ConfigurationTreeNode resultTree = new Codice.Client.Common.GameUI.ConfigurationTreeNode(
                name,
                wkTree.RevInfo,
                mount,
                wkTree.LocalInfo,
                Codice.Client.Commands.WkTree.XlinkWorkspaceTreeNode.GetXlink(wkTree),
                wkTree.ItemFsProtection,
                true);

            if (!wkTree.HasChildren)
                return resultTree;

            // Both queues are enqueued and dequeued together, so the node taken from each is
            // always the matching pair, and children are attached to the right copy.
            Queue<Codice.Client.Commands.WkTree.WorkspaceTreeNode> nodes = new Queue<Codice.Client.Commands.WkTree.WorkspaceTreeNode>();
            nodes.Enqueue(wkTree);

            Queue<Codice.Client.Common.GameUI.ConfigurationTreeNode> resultNodes = new Queue<Codice.Client.Common.GameUI.ConfigurationTreeNode>();
            resultNodes.Enqueue(resultTree);

            while (nodes.Count > 0)
            {
                Codice.Client.Commands.WkTree.WorkspaceTreeNode currentNode = nodes.Dequeue();
                Codice.Client.Common.GameUI.ConfigurationTreeNode currentResultNode = resultNodes.Dequeue();

                // Direct children of the start node are always copied, and bRecurse only decides
                // whether their descendants are queued. Example: bRecurse false, with the start
                // holding dir a and a holding file b, gives the start node and a, without b.
                foreach (var child in currentNode.Children)
                {
                    Codice.Client.Common.GameUI.ConfigurationTreeNode addedChild = AddChild(currentResultNode, child);

                    if (!child.HasChildren || !bRecurse)
                        continue;

                    nodes.Enqueue(child);
                    resultNodes.Enqueue(addedChild);
                }
            }

            return resultTree;
        }

        static Codice.Client.Common.GameUI.ConfigurationTreeNode AddChild(Codice.Client.Common.GameUI.ConfigurationTreeNode resultNode,
                                                                          Codice.Client.Commands.WkTree.WorkspaceTreeNode wkChild)
        {
            // A non-null xlink gives the child a new mount point, with an id built from the xlink
            // GUID and the parent's mount id and with the xlink's repository; other children reuse
            // the parent's mount.
            Codice.Client.Commands.Xlinks.ClientXlink xlink = Codice.Client.Commands.WkTree.XlinkWorkspaceTreeNode.GetXlink(wkChild);
            Codice.Client.Commands.MountPoint mount = xlink == null ? resultNode.Mount : 
                new Codice.Client.Commands.MountPoint(
                    Codice.Client.Commands.Mount.MountPointId.BuildForXlink(xlink.GUID, resultNode.Mount.Id), 
                    xlink.RepSpec);

            Codice.Client.Common.GameUI.ConfigurationTreeNode result = new Codice.Client.Common.GameUI.ConfigurationTreeNode(
                wkChild.Name, 
                wkChild.RevInfo, 
                mount,
                wkChild.LocalInfo, 
                xlink, 
                wkChild.ItemFsProtection, 
                true);

            // The copy is attached here and returned so BuildConfigurationTree can queue it as the
            // parent for the next level.
            resultNode.AddChild(result);

            return result;
        }
    }
}
