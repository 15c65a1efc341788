/*
 * Builds the server-side tree needed to restore a deleted item, choosing how by the item's kind.
 * Files become a single node, and Game UI workspaces copy the in-memory changed tree. Xlinked
 * directories use the xlink's changeset tree, and other directories use the revision tree at the
 * mount's loaded changeset. Directory trees are then walked breadth-first by ExplodeXlinks: every
 * nested xlink is resolved, its changeset tree is grafted under the xlink node, and its path is
 * recorded. The recorded paths then go to CloakedTreeRetriever.CloakXlinks. With
 * bHandleDeleteChangesets set, a changeset reported as deleted yields null instead of a tree.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using static Codice.Client.BaseCommands.UndoCheckoutCmdImpl;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Cloaked;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Matcher;

namespace Codice.Client.BaseCommands.Unco
{
    internal class UncoTreeProvider
    {
        private WorkspaceInfo mWkInfo;
        private IWorkspaceTreeHandler mTreeHandler;
        private IRepositorySpecResolver mRepSpecResolver;
        private IXlinkResolver mXlinkResolver;
        private IItemHandlerProvider mItemHandlerProvider;
        private ICloakedRulesLoader mCloakedRulesLoader;
        /// <summary>
        /// May be null; IsDeletedChangeset then treats every changeset as not deleted.
        /// </summary>
        private IDeletedChangeset mDeletedChangeset;

        internal UncoTreeProvider(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler,
            IRepositorySpecResolver repSpecResolver,
            IXlinkResolver xlinkResolver,
            IItemHandlerProvider itemHandlerProvider,
            ICloakedRulesLoader cloakedRulesLoader,
            IDeletedChangeset deletedChangeset)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
            mRepSpecResolver = repSpecResolver;
            mXlinkResolver = xlinkResolver;
            mItemHandlerProvider = itemHandlerProvider;
            mCloakedRulesLoader = cloakedRulesLoader;
            mDeletedChangeset = deletedChangeset;
        }

        /// <summary>
        /// Returns null when the needed changeset is deleted, or when the directory's path is
        /// cloaked and no tree exists; throws CmClientException when the tree cannot be found
        /// otherwise.
        /// </summary>
        internal TreeNode GetDeletedTree(
            RepositorySpec repSpec, TreeChangedNode deleted, string cmPath, 
            bool bHandleDeleteChangesets)
        {
            // A file needs no server lookup: its node is rebuilt from the changed node's own name,
            // revision and protection.
            if (!deleted.IsDirectory())
                return BuildTreeNodeFromChangedNode(deleted);

            // Game UI workspaces rebuild the subtree from the changed nodes already held in
            // memory, without any server query.
            if (mTreeHandler.IsGameUIWorkspace(mWkInfo))
                return BuildServerTreeFromDeletedTree(deleted);

            if (deleted.Xlinked)
            {
                return GetXlinkServerTree(
                    cmPath, deleted.ClientXLink, 
                    deleted.ItemFSProtection,
                    bHandleDeleteChangesets);
            }

            return GetDirectoryServerTree(
                repSpec, deleted.RevInfo, deleted.ItemFSProtection,
                cmPath, bHandleDeleteChangesets);
        }

        /// <summary>
        /// Fetches the xlink's changeset tree rooted at the xlink's root, then expands nested
        /// xlinks inside it against the xlink's own repository.
        /// </summary>
        TreeNode GetXlinkServerTree(
            string cmPath,
            ClientXlink clientXLink,
            int fsProtection,
            bool bHandleDeleteChangesets)
        {
            TreeNode result = GetXlinkChangesetTree(
                cmPath,
                clientXLink,
                bHandleDeleteChangesets);

            if (result == null)
                return null;

            // The restored root takes the protection of the deleted node rather than whatever the
            // server tree carries.
            result.ItemFSProtection = fsProtection;

            List<string> xlinkPaths = new List<string>();
            ExplodeXlinks(cmPath, clientXLink.RepSpec, result, xlinkPaths,
                bHandleDeleteChangesets);

            // "/" is the relative path because the tree starts at the xlink's root; xlinkPaths was
            // filled by ExplodeXlinks just above.
            return CloakedTreeRetriever.CloakXlinks(
                cmPath, clientXLink.RepSpec, "/", result, xlinkPaths, 
                mCloakedRulesLoader);
        }

        internal TreeNode GetDirectoryServerTree(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            int fsProtection,
            string cmPath,
            bool bHandleDeleteChangesets)
        {
            // The deleted-changeset check uses the changeset from the deleted node's revision
            // info.
            if (IsDeletedChangeset(repSpec, revInfo.Changeset, 
                bHandleDeleteChangesets))
                return null;

            RepositoryInfo repInfo = mRepSpecResolver.GetRepInfo(repSpec);
            IItemHandler itemHandler = mItemHandlerProvider.GetItemHandler(repInfo.Server);

            // The revision is looked up inside the mount point that owns cmPath, using the path
            // relative to that mount and the changeset the mount currently has loaded.
            MountPointWithPath mountPoint = mTreeHandler.GetMountPointFromCmPath(mWkInfo, cmPath);
            string relativeCmPath = mountPoint.GetRelativeCmPath(cmPath);

            TreeNode tree = UncoRevisionTreeRetriever.GetRevisionTree(
                mountPoint.MountPath,
                repInfo,
                revInfo,
                mTreeHandler.GetLoadedChangeset(mWkInfo, mountPoint),
                relativeCmPath,
                itemHandler, 
                mCloakedRulesLoader);

            // A missing tree is expected for a cloaked path, which restores nothing; any other
            // missing tree is an error.
            if (tree == null)
            {
                if (IsCloaked(repSpec, relativeCmPath, mCloakedRulesLoader))
                    return null;

                throw new CmClientException("REVISION_TO_RELOAD_NOT_FOUND");
            }

            tree.ItemFSProtection = fsProtection;

            List<string> xlinkPaths = new List<string>();
            ExplodeXlinks(cmPath, repSpec, tree, xlinkPaths, 
                bHandleDeleteChangesets);

            return CloakedTreeRetriever.CloakXlinks(
                mountPoint.MountPath, repSpec, relativeCmPath, tree, xlinkPaths, mCloakedRulesLoader);
        }

        /// <summary>
        /// Breadth-first walk that records the workspace path of each xlink node found and grafts
        /// its content. Child paths are built as parent path + "/" + name, so "/src" with child
        /// "lib" gives "/src/lib". Xlink nodes are not enqueued, because ExplodeXlink recurses into
        /// them with their own repository. Children without children are skipped, since they cannot
        /// hold xlinks.
        /// </summary>
        void ExplodeXlinks(
            string cmPath, 
            RepositorySpec repSpec,
            TreeNode serverTree, 
            List<string> xlinkPaths,
            bool bHandleDeleteChangesets)
        {
            if (!serverTree.HasChildren)
                return;

            Queue<TreeNodeWithPath> parentNodes = new Queue<TreeNodeWithPath>();
            parentNodes.Enqueue(new TreeNodeWithPath(cmPath, serverTree));

            while (parentNodes.Count > 0)
            {
                TreeNodeWithPath parent = parentNodes.Dequeue();
                foreach (TreeNode child in parent.Node.Children)
                {
                    if (XlinkTreeNode.IsXlinkNode(child))
                    {
                        string path = parent.CmPath + "/" + child.Name;
                        xlinkPaths.Add(path);
                        ExplodeXlink(
                            path,
                            (XlinkTreeNode)child, 
                            repSpec,
                            xlinkPaths,
                            bHandleDeleteChangesets);
                        continue;
                    }

                    if (!child.HasChildren)
                        continue;

                    string childPath = parent.CmPath + "/" + child.Name;
                    parentNodes.Enqueue(new TreeNodeWithPath(childPath, child));
                }
            }
        }

        /// <summary>
        /// Resolves the xlink against the repository of the tree that contains it and stores the
        /// complete xlink on the node. It then loads the target changeset tree and expands that
        /// tree's own xlinks first. Finally it moves the tree's revision info and children onto the
        /// xlink node.
        /// </summary>
        void ExplodeXlink(
            string mountPath,
            XlinkTreeNode xlinkNode, 
            RepositorySpec parentRepSpec,
            List<string> xlinkPaths,
            bool bHandleDeleteChangesets)
        {
            ClientXlink completeXlink = mXlinkResolver.ConvertXlinkToClientXlink(
                xlinkNode.Xlink, parentRepSpec);

            xlinkNode.UpdateXlink(completeXlink);

            TreeNode serverXlinkTree = GetXlinkChangesetTree(
                mountPath,
                completeXlink,
                bHandleDeleteChangesets);

            // A deleted target changeset leaves the xlink node with its updated xlink but no
            // children.
            if (serverXlinkTree == null)
                return;

            // Nested xlinks are expanded against the xlinked repository, since their specs are
            // relative to it, not to the parent repository.
            ExplodeXlinks(mountPath, completeXlink.RepSpec, serverXlinkTree, xlinkPaths,
                bHandleDeleteChangesets);

            xlinkNode.UpdateRevisionInfo(serverXlinkTree.RevInfo);
            if (!serverXlinkTree.HasChildren)
                return;

            foreach (TreeNode child in serverXlinkTree.Children)
                xlinkNode.AddChildWithoutChecks(child);
        }

        /// <summary>
        /// Returns null for a deleted changeset and throws when the server returns no tree;
        /// otherwise the tree is recursive from the xlink's root.
        /// </summary>
        TreeNode GetXlinkChangesetTree(
            string mountPath,
            ClientXlink xlink,
            bool bHandleDeleteChangesets)
        {
            if (IsDeletedChangeset(
                xlink.RepSpec, 
                xlink.ChangesetId, 
                bHandleDeleteChangesets))
                return null;

            RepositoryInfo repInfo = mRepSpecResolver.GetRepInfo(xlink.RepSpec);

            IItemHandler itemHandler = mItemHandlerProvider.GetItemHandler(repInfo.Server);

            TreeNode tree = CloakedTreeRetriever.GetChangesetTree(
                mountPath,
                repInfo,
                xlink.ChangesetId,
                xlink.Root, 
                TreeOptions.Recursive,
                itemHandler,
                mCloakedRulesLoader);

            if (tree == null)
                throw new CmClientException("REVISION_TO_RELOAD_NOT_FOUND");

            return tree;
        }

        /// <summary>
        /// True only when deleted-changeset handling is requested, a checker exists, and the
        /// checker reports the changeset as deleted.
        /// </summary>
        bool IsDeletedChangeset(
            RepositorySpec repSpec,
            long changesetId,
            bool bHandleDeleteChangesets)
        {
            return bHandleDeleteChangesets && mDeletedChangeset != null && 
                mDeletedChangeset.IsDeletedChangeset(repSpec, changesetId);
        }

        /// <summary>
        /// Copies the changed subtree into plain TreeNode objects, keeping xlink data, for
        /// workspaces that skip the server.
        /// </summary>
        TreeNode BuildServerTreeFromDeletedTree(TreeChangedNode deleted)
        {
            TreeNode result = BuildTreeNodeFromChangedNode(deleted);

            if (!deleted.HasChildren)
                return result;

            foreach (TreeChangedNode child in deleted.Children)
                BuildServerTreeFromDeletedTree(child, result);

            return result;
        }

        /// <summary>
        /// Adds the copy of chgNode under serverParent, then recurses into its children
        /// depth-first.
        /// </summary>
        void BuildServerTreeFromDeletedTree(
            TreeChangedNode chgNode,
            TreeNode serverParent)
        {
            TreeNode node = BuildTreeNodeFromChangedNode(chgNode);
            serverParent.AddChild(node);

            if (!chgNode.HasChildren)
                return;

            foreach (TreeChangedNode child in chgNode.Children)
                BuildServerTreeFromDeletedTree(child, node);
        }

        TreeNode BuildTreeNodeFromChangedNode(TreeChangedNode chgNode)
        {
            TreeNode result = new TreeNode(
                chgNode.Name, 
                chgNode.RevInfo,
                chgNode.ItemFSProtection);

            // Xlinked nodes are wrapped so the client xlink travels with the node.
            if (chgNode.Xlinked)
                result = new XlinkTreeNode(result, chgNode.ClientXLink);

            return result;
        }

        /// <summary>
        /// Combines workspace, client and repository-global cloaking rules and matches cmPath with
        /// the platform's path comparison and case sensitivity; with no rules at all nothing is
        /// cloaked.
        /// </summary>
        static bool IsCloaked(
            RepositorySpec repSpec,
            string cmPath,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            List<string> cloakedRules = new List<string>();
            cloakedRules.AddRange(cloakedRulesLoader.GetWorkspaceRules());
            cloakedRules.AddRange(cloakedRulesLoader.GetClientRules());
            cloakedRules.AddRange(cloakedRulesLoader.GetGlobalRules(repSpec));

            if (cloakedRules.Count == 0)
                return false;

            Filter filter = new Filter(
                PathHelper.GetPathComparer(),
                PathHelper.GetPathComparison(),
                PathHelper.IsCaseInsensitiveFs());

            foreach (string cloakedRule in cloakedRules)
                filter.AddRule(cloakedRule);

            return PathMatcher.Match(filter, cmPath);
        }

        /// <summary>
        /// Queue entry pairing a node with its workspace path, so ExplodeXlinks can build child
        /// paths without walking back up the tree.
        /// </summary>
        class TreeNodeWithPath
        {
            private TreeNode mNode;
            private string mCmPath;

            internal TreeNodeWithPath(string cmPath, TreeNode node)
            {
                mCmPath = cmPath;
                mNode = node;
            }

            internal string CmPath { get { return mCmPath; } }
            internal TreeNode Node { get { return mNode; } }
        }
    }
}
