/*
 * Works out which mount point (the workspace root, an xlink, or a transformed mount) a workspace
 * tree node or cm path belongs to, and lists the mount points of a tree. Mount ids are built by
 * chaining xlink GUIDs onto a parent id, starting from WORKSPACE_ROOT or from a transformed node's
 * own stored id. Path lookups and original-parent climbs go through the shared
 * WorkspaceNodeSearcher, whose current root node defines what the workspace root is. Downward
 * searches are breadth-first over a queue of MountTree entries filled by WalkMountTree, which
 * stops at each xlink or transformed directory and queues it as a mount of its own.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceMountPointSearcher
    {
        internal WorkspaceMountPointSearcher(WorkspaceNodeSearcher nodeSearcher)
        {
            mNodeSearcher = nodeSearcher;
        }

        /// <summary>
        /// Returns the mount points that enclose cmPath, outermost first. When the whole path
        /// resolves, ReturnOriginalParent starts the climb from the node's original parent, so a
        /// path naming an xlink root leaves that xlink's own mount out. A cmPath of "/" makes the
        /// searcher return null, and so does an unresolved path, and both give an empty list.
        /// </summary>
        internal IList<MountPointWithPath> GetMountPointsParentsOfFromRootToBottom(string cmPath)
        {
            List<MountPointWithPath> mountPoints = new List<MountPointWithPath>();

            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(cmPath, 
                WorkspaceNodeSearcher.SearchPathOptions.LastControlledNodeOnPath
                | WorkspaceNodeSearcher.SearchPathOptions.IsCmPath
                | WorkspaceNodeSearcher.SearchPathOptions.ReturnOriginalParent);

            if (node == null)
                return mountPoints;

            // Nodes are pushed while climbing upward, so the top of the stack is the outermost
            // mount root.
            Stack<WorkspaceTreeNode> mountRootNodes = GetMountPointRootNodesFromWkRootToNode(node);

            // ALWAYS WORKSPACE ROOT
            MountPointWithPath mount = MountPointWithPath.BuildWorkspaceRootMountPoint(mountRootNodes.Pop().RepSpec);
            mountPoints.Add(mount);

            // Each remaining xlink root gets an id chained onto the previous mount's id, so the
            // ids nest in path order.
            while (mountRootNodes.Count > 0)
            {
                mount = BuildXlinkMountPointWithPath(mountRootNodes.Pop(), mount.Id);
                mountPoints.Add(mount);
            }

            return mountPoints;
        }

        /// <summary>
        /// Resolves the deepest existing node on cmPath and climbs to its nearest workspace root or
        /// xlink node. The result is null when nothing is found.
        /// </summary>
        internal MountPointWithPath GetMountPointFromCmPath(string cmPath)
        {
            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(cmPath, 
                WorkspaceNodeSearcher.SearchPathOptions.LastControlledNodeOnPath
                | WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);

            return GetMountPointWithPathFromNode(node);
        }

        /// <summary>
        /// Pairs the node's mount id with the node's own RepSpec, so callers pass a mount root when
        /// they want the mount's repository.
        /// </summary>
        internal MountPoint GetMountPointFromNode(WorkspaceTreeNode node)
        {
            MountPointId mountId = GetMountPointIdFromNode(node);
            if (mountId == null)
                return null;

            return new MountPoint(mountId, node.RepSpec);
        }

        /// <summary>
        /// Quick cases: null gives null, the root gives WORKSPACE_ROOT, and a transformed node
        /// gives its stored id. Otherwise the code climbs tree Parent links, not original parents,
        /// and pushes every xlink node, including the starting node if it is one. The climb stops
        /// at the root or at a transformed node, which is pushed as well. Example: a node inside
        /// xlink B inside xlink A gives the stack root, A, B (root on top) and the id
        /// BuildForXlink(B, BuildForXlink(A, WORKSPACE_ROOT)).
        /// </summary>
        internal MountPointId GetMountPointIdFromNode(WorkspaceTreeNode node)
        {
            if (node == null)
                return null;

            if (mNodeSearcher.IsRootNode(node))
                return MountPointId.WORKSPACE_ROOT;

            if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return TransformedWorkspaceTreeNode.GetTransformedMountId(node);

            Stack<WorkspaceTreeNode> xlinkNodes = new Stack<WorkspaceTreeNode>();
            for (; node != null; node = node.Parent)
            {
                if (mNodeSearcher.IsRootNode(node))
                {
                    xlinkNodes.Push(node);
                    break;
                }

                if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                {
                    xlinkNodes.Push(node);
                    break;
                }

                if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    continue;

                xlinkNodes.Push(node);
            }

            WorkspaceTreeNode topXlinkNode = xlinkNodes.Pop();
            MountPointId resultId = mNodeSearcher.IsRootNode(topXlinkNode) ?
                MountPointId.WORKSPACE_ROOT : null;

            // When the climb stopped at a transformed node, node still refers to it, so that
            // node's stored id becomes the base of the chain.
            if (resultId == null)
                resultId = TransformedWorkspaceTreeNode.GetTransformedMountId(node);

            while (xlinkNodes.Count > 0)
            {
                resultId = MountPointId.BuildForXlink(XlinkWorkspaceTreeNode.GetXlink(xlinkNodes.Pop()).GUID, resultId);
            }

            return resultId;
        }
        
        /// <summary>
        /// Wraps the root found by GetMountIdRootNode with its cm path. Returns null when the mount
        /// is not present in the tree.
        /// </summary>
        internal MountPointWithPath GetMountPointWithPath(
            MountPointId mountId, 
            WorkspaceTreeNode wkRootNode,
            bool bHasTransformedRules)
        {
            WorkspaceTreeNode root = GetMountIdRootNode(mountId, wkRootNode, bHasTransformedRules);

            if (root == null)
                return null;

            return new MountPointWithPath(mountId, 
                root.RepSpec,
                WorkspaceNodeOperations.GetCmPath(root));
        }

        /// <summary>
        /// Finds the node where mountId is mounted by a breadth-first search over mounts, starting
        /// at wkRootNode. Null and not-loaded ids give null, and the workspace root id returns
        /// wkRootNode directly.
        /// </summary>
        internal WorkspaceTreeNode GetMountIdRootNode(
            MountPointId mountId,
            WorkspaceTreeNode wkRootNode,
            bool bHasTransformedRules)
        {
            if (mountId == null || mountId.IsNotLoadedRoot)
                return null;

            if (mountId.IsWorkspaceRoot)
                return wkRootNode;

            // Without transformed rules, only mounts on mountId's parent chain need expanding, so
            // other subtrees are pruned. Transformed mounts take their ids from the node rather
            // than from this chain, so with rules nothing is pruned and the dictionary stays null.
            // The short-circuit checks below keep it from being read in that case.
            Dictionary<MountPointId, object> involvedMounts = bHasTransformedRules ? null : CalculateInvolvedMounts(mountId);

            // A parent chain that does not end at WORKSPACE_ROOT cannot be reached from
            // wkRootNode.
            if (!bHasTransformedRules && !involvedMounts.ContainsKey(MountPointId.WORKSPACE_ROOT))
                return null;

            Queue<MountTree> pendingMountTrees = new Queue<MountTree>();
            pendingMountTrees.Enqueue(new MountTree(wkRootNode, MountPointId.WORKSPACE_ROOT));

            while (pendingMountTrees.Count > 0)
            {
                MountTree mountTree = pendingMountTrees.Dequeue();

                if (mountId.Equals(mountTree.MountId))
                {
                    // A matching transformed node is mapped to the nearest workspace root or xlink
                    // node above it, climbing through original parents.
                    return TransformedWorkspaceTreeNode.IsTransformedNode(mountTree.RootNode) ?
                        GetMountPointRootNodeFromNode(mountTree.RootNode) :
                        mountTree.RootNode;
                }

                // Mounts off the target's parent chain are not walked, so their nested mounts are
                // never queued.
                if (!bHasTransformedRules && !involvedMounts.ContainsKey(mountTree.MountId))
                    continue;

                WalkMountTree(mountTree, pendingMountTrees);
            }

            return null;
        }

        /// <summary>
        /// Resolves mount.MountPath and requires that node to be the root of exactly this mount
        /// with the same RepSpec. Otherwise it throws InvalidMountPointException, which includes
        /// the case where the path does not resolve.
        /// </summary>
        internal WorkspaceTreeNode GetMountPointRootNode(MountPointWithPath mount)
        {
            WorkspaceTreeNode node = mNodeSearcher.GetNodeForPath(mount.MountPath, 
                WorkspaceNodeSearcher.SearchPathOptions.IsCmPath);

            if (!IsMountPointRoot(node, mount.Mount))
                throw new InvalidMountPointException(mount, mNodeSearcher.WkInfo);

            return node;
        }

        /// <summary>
        /// Lists the workspace root and then every xlink mount in breadth-first order. Transformed
        /// mounts are walked so that xlinks inside them are found, but they are not listed
        /// themselves.
        /// </summary>
        internal static List<MountPointWithPath> GetWorkspaceMountPoints(
            WorkspaceTreeNode wkRootNode)
        {
            List<MountPointWithPath> mountPoints = new List<MountPointWithPath>();

            mountPoints.Add(MountPointWithPath.BuildWorkspaceRootMountPoint(
                wkRootNode.RepSpec));

            Queue<MountTree> pendingMountTrees = new Queue<MountTree>();
            pendingMountTrees.Enqueue(new MountTree(wkRootNode, MountPointId.WORKSPACE_ROOT));

            while (pendingMountTrees.Count > 0)
            {
                MountTree mountTree = pendingMountTrees.Dequeue();

                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(mountTree.RootNode))
                {
                    MountPointWithPath mount = new MountPointWithPath(
                        mountTree.MountId,
                        mountTree.RootNode.RepSpec,
                        WorkspaceNodeOperations.GetCmPath(mountTree.RootNode));

                    mountPoints.Add(mount);
                }

                WalkMountTree(mountTree, pendingMountTrees);
            }

            return mountPoints;
        }

        /// <summary>
        /// For the workspace root id, only the searcher's root node with an equal RepSpec matches.
        /// For other ids, both the node's computed mount id and its RepSpec must equal the mount's.
        /// </summary>
        bool IsMountPointRoot(WorkspaceTreeNode node, MountPoint mount)
        {
            if (node == null)
                return false;

            if (mount.Id.IsWorkspaceRoot)
            {
                if (!mNodeSearcher.IsRootNode(node))
                    return false; 

                return mount.RepSpec.Equals(node.RepSpec);
            }

            MountPointId id = GetMountPointIdFromNode(node);

            if (!id.Equals(mount.Id))
                return false;

            return mount.RepSpec.Equals(node.RepSpec);
        }

        /// <summary>
        /// Climbs from node to its mount root through original parents and pairs that mount with
        /// the root's cm path. Returns null when node is null or no root is reached.
        /// </summary>
        MountPointWithPath GetMountPointWithPathFromNode(WorkspaceTreeNode node)
        {
            WorkspaceTreeNode sourceParentNode = GetMountPointRootNodeFromNode(node);
            if (sourceParentNode == null)
                return null;

            MountPoint mountPoint = GetMountPointFromNode(sourceParentNode);

            return new MountPointWithPath(mountPoint,
                WorkspaceNodeOperations.GetCmPath(sourceParentNode));
        }

        /// <summary>
        /// Climbs through original parents, so moved transformed nodes are traced back to their
        /// source, and pushes each workspace root or xlink node it passes.
        /// </summary>
        Stack<WorkspaceTreeNode> GetMountPointRootNodesFromWkRootToNode(
            WorkspaceTreeNode node)
        {
            Stack<WorkspaceTreeNode> result = new Stack<WorkspaceTreeNode>();

            while (node != null)
            {
                if (IsMountPointRoot(node))
                    result.Push(node);

                node = mNodeSearcher.GetOriginalParentNode(node);
            }

            return result;
        }

        /// <summary>
        /// Makes the same climb as above but returns the first, innermost mount root.
        /// </summary>
        WorkspaceTreeNode GetMountPointRootNodeFromNode(WorkspaceTreeNode node)
        {
            while (node != null)
            {
                if (IsMountPointRoot(node))
                    return node;

                node = mNodeSearcher.GetOriginalParentNode(node);
            }

            return null;
        }

        /// <summary>
        /// Only the workspace root and xlink nodes count as mount roots here; transformed nodes do
        /// not.
        /// </summary>
        private bool IsMountPointRoot(WorkspaceTreeNode node)
        {
            if (mNodeSearcher.IsRootNode(node))
                return true; 

            return XlinkWorkspaceTreeNode.IsXlinkWkNode(node);
        }

        /// <summary>
        /// Collects mountId and every ancestor as keys, with unused null values. Example: B inside
        /// A inside the root yields {B, A, WORKSPACE_ROOT}.
        /// </summary>
        static Dictionary<MountPointId, object> CalculateInvolvedMounts(MountPointId mountId)
        {
            Dictionary<MountPointId, object> involvedMountIds = new Dictionary<MountPointId, object>();

            while (mountId != null)
            {
                involvedMountIds.Add(mountId, null);
                mountId = mountId.Parent;
            }

            return involvedMountIds;
        }

        /// <summary>
        /// Scans the directories of one mount breadth-first and queues each nested mount it finds.
        /// Every xlink child is queued with an id chained onto this mount's id. A transformed
        /// directory with children is queued with its stored id, while one without children is
        /// skipped. Neither kind is descended into here; each is scanned when it is dequeued.
        /// </summary>
        static void WalkMountTree(
            MountTree mountTree,
            Queue<MountTree> pendingMountTrees)
        {
            if (!mountTree.RootNode.HasChildren)
                return;

            Queue<WorkspaceTreeNode> nodesToWalk = new Queue<WorkspaceTreeNode>();
            nodesToWalk.Enqueue(mountTree.RootNode);

            while (nodesToWalk.Count > 0)
            {
                WorkspaceTreeNode node = nodesToWalk.Dequeue();
                foreach (WorkspaceTreeNode childNode in node.Children)
                {
                    if (XlinkWorkspaceTreeNode.IsXlinkWkNode(childNode))
                    {
                        MountPointId childMountId =
                            MountPointId.BuildForXlink(XlinkWorkspaceTreeNode.GetXlink(childNode).GUID, mountTree.MountId);

                        pendingMountTrees.Enqueue(new MountTree(childNode, childMountId));
                        continue;
                    }

                    if (!childNode.HasChildren)
                        continue;

                    if (TransformedWorkspaceTreeNode.IsTransformedNode(childNode))
                    {
                        pendingMountTrees.Enqueue(new MountTree(childNode,
                            TransformedWorkspaceTreeNode.GetTransformedMountId(childNode)));
                        continue;
                    }

                    nodesToWalk.Enqueue(childNode);
                }
            }
        }

        static MountPointWithPath BuildXlinkMountPointWithPath(
            WorkspaceTreeNode xlinkRootNode, MountPointId parentMountId)
        {
            return new MountPointWithPath(
                BuildXlinkMountPoint(xlinkRootNode, parentMountId),
                WorkspaceNodeOperations.GetCmPath(xlinkRootNode));
        }

        static MountPoint BuildXlinkMountPoint(WorkspaceTreeNode xlinkRootNode, 
            MountPointId parentMountId)
        {
            // Asserts that the node carries an xlink and that a parent id exists, then chains the
            // xlink GUID onto parentMountId.
            ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(xlinkRootNode);
            CmAssert.AssertIsNotNull(xlink, 
                "Wrong mount point root.");
            CmAssert.AssertIsNotNull(parentMountId,
                "Missing parent mount.");

            return new MountPoint(
                MountPointId.BuildForXlink(xlink.GUID, parentMountId),
                xlinkRootNode.RepSpec);
        }
        
        /// <summary>
        /// Pairs a mount's root node with its mount id for the breadth-first queues.
        /// </summary>
        class MountTree
        {
            internal readonly WorkspaceTreeNode RootNode;
            internal readonly MountPointId MountId;

            internal MountTree(WorkspaceTreeNode root, MountPointId id)
            {
                RootNode = root;
                MountId = id;
            }
        }
        
        readonly WorkspaceNodeSearcher mNodeSearcher;
    }
}
