/*
 * Resolves the xlinks of a solved tree breadth first. Each queued tree is scanned by Walk for
 * xlink nodes. Resolve then fixes each xlink's relative server or repository, loads its target
 * tree through the ITreeSolver, records a mount point, grafts the loaded children under the xlink
 * node and queues that subtree, so nested xlinks are handled in later rounds. Failures don't stop
 * the walk: they are stored in content.UnresolvedXlinks under the xlink's path.
 * content.MountPoints grows along the way and feeds both relative resolution and the
 * self-inclusion check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Tree.Partial;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class XlinkTreeResolver
    {
        public XlinkTreeResolver(ITreeSolver treeSolver)
        {
            mTreeSolver = treeSolver;
        }

        public void ResolveXlinks(
            MountPointId mountId,
            string cmPath,
            SelectorSolverContent content,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // The loop ends once a round of Resolve enqueues nothing new, that is, when no loaded
            // tree holds further resolvable xlinks.
            Queue queue = new Queue();

            queue.Enqueue(new ExpandTree(mountId, cmPath, content.Tree));

            while (queue.Count > 0)
            {
                ExpandTree expandTree = queue.Dequeue() as ExpandTree;

                List<XlinkTreeNodeWithPath> xlinks = Walk(
                    expandTree.CmPath, expandTree.Tree);

                Resolve(
                    expandTree.MountId, xlinks,
                    content, cloakedRulesLoader, queue);
            }
        }

        void Resolve(
            MountPointId mountId,
            List<XlinkTreeNodeWithPath> xlinks,
            SelectorSolverContent content,
            ICloakedRulesLoader cloakedRulesLoader,
            Queue q)
        {
            foreach(XlinkTreeNodeWithPath node in xlinks)
            {
                // SolveRelative may rewrite the RepSpec of the xlink it receives, so it works on
                // ClientXlink.Clone's result, which replaces the node's xlink only later through
                // UpdateXlink.
                ClientXlink xlink = ClientXlink.Clone(node.Node.Xlink);
                SolveRelative(node.Path, xlink, content);

                // The xlink's path is its parent's path plus the xlink's own name, e.g. parent
                // "/src" and name "lib" give "/src/lib".
                string cmPath = WorkspacePath.CombineCmPath(
                    node.Path, xlink.Name);
                TreeNode providedTree = ResolveXlinkTarget(
                    cmPath, xlink, content, cloakedRulesLoader);

                // The mount point is added even when loading failed, and only after
                // ResolveXlinkTarget. The self-inclusion check for this xlink therefore sees the
                // mounts above it but not itself, while nested xlinks do see it.
                MountPointWithPath xlinkMountPoint = new MountPointWithPath(
                    MountPointId.BuildForXlink(xlink.GUID, mountId),
                    xlink.RepSpec,
                    cmPath);
                content.MountPoints.Add(xlinkMountPoint);

                // Update the node's Xlink with the resolved one
                node.Node.UpdateXlink(xlink);

                // Without a tree the node gets no children and nothing is queued; the reason is
                // already in UnresolvedXlinks.
                if (providedTree == null)
                    continue;

                // Set the node's revinfo with the one we just resolved
                node.Node.RevInfo = providedTree.RevInfo;

                // Copy the tree resolved into the solved xlink node
                CopyChildren(providedTree, node.Node);

                // Nested xlinks are scanned from this path, with this xlink's mount id as their
                // parent.
                q.Enqueue(new ExpandTree(
                    xlinkMountPoint.Id, cmPath, providedTree));
            }
        }

        TreeNode ResolveXlinkTarget(
            string xlinkCmPath,
            ClientXlink xlink,
            SelectorSolverContent content,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            RepositoryInfo repInfo;

            // The repository check records its own failure reason, so a false result just returns.
            if (!TryGetXlinkRepository(
                mTreeSolver, xlinkCmPath, xlink.RepSpec, content, out repInfo))
                return null;

            try
            {
                long csetId = mTreeSolver.GetChangesetId(
                    repInfo, xlink.ChangesetGuid);

                // The xlink's path fills GetTree's repMountPath parameter, and xlink.Root fills
                // its cmPath parameter.
                TreeNode result = mTreeSolver.GetTree(
                    xlinkCmPath, repInfo, xlink.Root, csetId, cloakedRulesLoader);

                if (result != null)
                {
                    // The resolved changeset id is stored on the xlink only when its tree loaded.
                    xlink.ChangesetId = csetId;
                    return result;
                }
                // The error text joins the id, repository name and server with '@', e.g.
                // "15@main@srv"; CheckChangesetExists tells a missing changeset apart from an
                // unloadable tree.
                string xlinkDescription = string.Format(
                    "{0}@{1}@{2}", csetId, repInfo.Name, repInfo.Server);

                if (!mTreeSolver.CheckChangesetExists(repInfo, csetId))
                {
                    content.UnresolvedXlinks.Add(xlinkCmPath,
                        new CmException("CHANGESET_DOESNTEXIST", xlinkDescription));
                    return null;
                }

                content.UnresolvedXlinks.Add(xlinkCmPath,
                    new CmClientException("CSET_TREE_CANNOT_BE_LOADED",
                    xlinkDescription));
            }
            catch (Exception ex)
            {
                // Any exception from the changeset lookup, tree load or existence check is
                // recorded as the xlink's reason instead of propagating.
                content.UnresolvedXlinks.Add(xlinkCmPath, ex);
            }

            return null;
        }

        /// <summary>
        /// Hands each child of src to dst.AddChild; a src without children leaves dst as it is.
        /// </summary>
        void CopyChildren(TreeNode src, TreeNode dst)
        {
            if (!src.HasChildren)
                return;

            foreach (TreeNode child in src.Children)
            {
                dst.AddChild(child);
            }
        }

        /// <summary>
        /// Depth-first search that stops at xlink nodes. Each is recorded with its parent's path,
        /// and its contents are not searched here because they come from the xlink's own tree in a
        /// later round. A null node or one without children gives an empty list.
        /// </summary>
        List<XlinkTreeNodeWithPath> Walk(string cmPath, TreeNode node)
        {
            List<XlinkTreeNodeWithPath> result = new List<XlinkTreeNodeWithPath>();

            if (node == null ||
                node.Children == null ||
                node.ChildrenCount == 0)
                return result;

            foreach (TreeNode child in node.Children)
            {
                if (XlinkTreeNode.IsXlinkNode(child))
                {
                    result.Add(new XlinkTreeNodeWithPath(
                        cmPath, child as XlinkTreeNode));
                    continue;
                }

                string childPath = WorkspacePath.CombineCmPath(
                    cmPath, child.Name);
                result.AddRange(Walk(childPath, child));
            }

            return result;
        }

        /// <summary>
        /// Throws when a mount of the same repository spec sits at a path that
        /// PathHelper.IsParentOf reports as a parent of the xlink path, e.g. repository A mounted
        /// at "/" and an xlink at "/lib" pointing back to A.
        /// </summary>
        static void CheckRepositoryLoadedInsideItself(
            SelectorSolverContent content,
            RepositorySpec repSpec,
            string xlinkCmPath)
        {
            foreach (MountPointWithPath mount in content.MountPoints)
            {
                if (!mount.RepSpec.Equals(repSpec))
                    continue;

                if (!PathHelper.IsParentOf(mount.MountPath, xlinkCmPath))
                    continue;

                throw new RepositoryLoadedInsideItselfException(repSpec,
                    xlinkCmPath, mount.MountPath);
            }
        }

        /// <summary>
        /// Returns false, with repInfo null and the reason recorded under xlinkCmPath, when the
        /// repository would contain itself, the lookup throws or it returns null; otherwise returns
        /// true.
        /// </summary>
        public static
            bool TryGetXlinkRepository(
                ITreeSolver treeSolver,
                string xlinkCmPath,
                RepositorySpec xlinkRepSpec,
                SelectorSolverContent content,
                out RepositoryInfo repInfo)
        {
            try
            {
                CheckRepositoryLoadedInsideItself(
                    content, xlinkRepSpec, xlinkCmPath);

                repInfo = treeSolver.GetRepInfo(xlinkRepSpec);
            }
            catch (Exception ex)
            {
                content.UnresolvedXlinks.Add(xlinkCmPath, ex);

                repInfo = null;
                return false;
            }

            if (repInfo == null)
            {
                content.UnresolvedXlinks.Add(xlinkCmPath,
                    new CmException("REP_NOT_FOUND", xlinkRepSpec));
                return false;
            }

            return true;
        }

        internal static void SolveRelative(string parentPath, Xlink xlink,
            SelectorSolverContent content)
        {
            // Xlinks with neither relative flag keep their repository spec untouched.
            if (!xlink.RelativeServer && !xlink.RelativeRepository)
                return;

            string xlinkSpec = XlinkSpecGenerator.GetSpec(xlink);
            mLog.DebugFormat("Solving relative data for xlink {0}", xlinkSpec);

            // If no parent spec is found, the relative parts stay as they were and only a debug
            // line is written.
            RepositorySpec parentRepSpec = GetRepositorySpec(parentPath, content);

            if(parentRepSpec == null)
            {
                mLog.DebugFormat(
                    "Unable to resolve parent repository info for relative xlink: {0}",
                    xlinkSpec);
                return;
            }

            // Name and server are taken separately from the parent's spec, so an xlink flagged
            // relative only to the server keeps its own repository name.
            if (xlink.RelativeRepository)
                xlink.RepSpec.Name = parentRepSpec.Name;

            if (xlink.RelativeServer)
                xlink.RepSpec.Server = parentRepSpec.Server;
        }

        ITreeSolver mTreeSolver;
        static readonly ILog mLog = LogManager.GetLogger("XlinkResolver");

        /// <summary>
        /// With a single mount, its spec is returned whatever the path. With several mounts, the
        /// deepest one whose path WorkspacePath.InCmPath accepts wins, e.g. mounts "/" and "/lib"
        /// with path "/lib/sub" give "/lib"'s spec. If that match is an unresolved xlink the result
        /// is null, with no fallback to an outer mount.
        /// </summary>
        static RepositorySpec GetRepositorySpec(
            string path, SelectorSolverContent content)
        {
            if (content.MountPoints.Count == 0)
                return null;

            if (content.MountPoints.Count == 1)
                return content.MountPoints[0].RepSpec;

            // Sorting a copy leaves content.MountPoints in insertion order.
            List<MountPointWithPath> mounts =
                new List<MountPointWithPath>(content.MountPoints);

            mounts.Sort(new MountPointCmPathComparer(
                PathHelper.GetPathSorter()));

            // Mounts are now sorted by longest mountpoint path first
            mounts.Reverse();

            foreach (MountPointWithPath mount in mounts)
            {
                if (!WorkspacePath.InCmPath(path, mount.MountPath))
                    continue;

                if (content.UnresolvedXlinks.ContainsKey(mount.MountPath))
                    return null;

                return mount.RepSpec;
            }

            return null;
        }

        /// <summary>
        /// Pairs an xlink node with the path of the directory that holds it.
        /// </summary>
        class XlinkTreeNodeWithPath
        {
            internal XlinkTreeNodeWithPath(string cmPath, XlinkTreeNode node)
            {
                Node = node;
                Path = cmPath;
            }

            internal string Path;
            internal XlinkTreeNode Node;
        }

        /// <summary>
        /// One queued unit of work: a tree to scan, the path it sits at, and the mount id its
        /// xlinks take as parent.
        /// </summary>
        class ExpandTree
        {
            internal ExpandTree(MountPointId mountId, string cmPath, TreeNode tree)
            {
                MountId = mountId;
                Tree = tree;
                CmPath = cmPath;
            }

            internal MountPointId MountId;
            internal TreeNode Tree;
            internal string CmPath;
        }

        /// <summary>
        /// Supplies the repository, changeset and tree lookups; TryGetXlinkRepository receives one
        /// as a parameter rather than using mTreeSolver.
        /// </summary>
        public interface ITreeSolver
        {
            RepositoryInfo GetRepInfo(RepositorySpec repSpec);

            long GetChangesetId(RepositoryInfo repInfo, Guid cset);

            TreeNode GetTree(
                string repMountPath,
                RepositoryInfo repInfo,
                string cmPath,
                long csetId,
                ICloakedRulesLoader cloakedRulesLoader);

            bool CheckChangesetExists(RepositoryInfo repInfo, long csetId);
        }
    }
}
