/*
 * Loads the tree of a changeset in a repository, below a root path, preferring a copy kept in
 * local storage. On a miss the tree is built from the server. If local storage records a previous
 * changeset for the mount whose tree still loads, only the server diff from that changeset is
 * applied to it. Otherwise, or on any error, the full tree is fetched. Xlink nodes are then
 * resolved into client xlinks and collected, and the tree is saved locally. The configuration
 * variant converts that TreeNode result into ConfigurationTreeNodes.
 */
using System;
using System.Collections.Generic;
using Codice.LogWrapper;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Tree;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer.DataStore.Trees;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    internal static class TargetTreeLoader
    {
        internal static MountTreeContent<ConfigurationTreeNode> GetTargetConfigurationTree(
            WorkspaceInfo wkInfo, MountPoint mount, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            // A local hit is returned as stored, without contacting the server or resolving xlinks
            // again.
            MountTreeContent<ConfigurationTreeNode> localTree =
                LocalTreesStorage.LoadAsConfigurationNode(wkInfo, mount, repInfo, csetId, rootCmPath);

            if (localTree != null)
                return localTree;

            return GetConfigurationTreeFromServer(wkInfo, mount, repInfo, csetId, rootCmPath);
        }

        internal static MountTreeContent<TreeNode> GetTargetTree(
            WorkspaceInfo wkInfo, MountPointId mountId, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            MountTreeContent<TreeNode> localTree =
                LocalTreesStorage.LoadAsTreeNode(wkInfo, mountId, repInfo, csetId, rootCmPath);

            if (localTree != null)
                return localTree;

            return GetTreeFromServer(wkInfo, mountId, repInfo, csetId, rootCmPath);
        }

        static MountTreeContent<ConfigurationTreeNode> GetConfigurationTreeFromServer(
            WorkspaceInfo wkInfo, MountPoint mount, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            MountTreeContent<TreeNode> tree = GetTreeFromServer(
                wkInfo, mount.Id, repInfo, csetId, rootCmPath);

            if (tree == null)
                return null;

            MountTreeContent<ConfigurationTreeNode> treeContent = new MountTreeContent<ConfigurationTreeNode>();
            // ConvertTree fills treeContent.XlinkNodes while it walks, so the collected xlinks are
            // nodes of the new configuration tree and not the XlinkTreeNodes from the server tree.
            treeContent.Tree = TreeNodeConverter.ConvertTree(mount, tree.Tree, treeContent.XlinkNodes);
            return treeContent;
        }

        static MountTreeContent<TreeNode> GetTreeFromServer(
            WorkspaceInfo wkInfo, MountPointId mountId, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            MountTreeContent<TreeNode> treeContent = new MountTreeContent<TreeNode>();

            treeContent.Tree = BuildServerTree(wkInfo, mountId, repInfo, csetId, rootCmPath);

            // ResolveXlinks updates nodes inside treeContent.Tree before SaveTree stores that same
            // tree, so the stored tree carries the resolved xlinks.
            ResolveXlinks(treeContent, repInfo);

            LocalTreesStorage.SaveTree(
                wkInfo, mountId, csetId, rootCmPath, treeContent.Tree);

            return treeContent;
        }

        static TreeNode BuildServerTree(
            WorkspaceInfo wkInfo, MountPointId mountId, RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            long cachedCset = LocalTreesStorage.GetCachedRepositoryCset(wkInfo, mountId, repInfo);

            // Both -1 and 0 are treated as having no cached changeset, so the full tree is
            // requested.
            if (cachedCset == -1 || cachedCset == 0)
                return GetFullTreeFromServer(repInfo, csetId, rootCmPath);

            MountTreeContent<TreeNode> cachedTree =
                LocalTreesStorage.LoadAsTreeNode(wkInfo, mountId, repInfo, cachedCset, rootCmPath);

            // A changeset can be recorded while its tree no longer loads; that case also falls
            // back to the full tree.
            if (cachedTree == null)
                return GetFullTreeFromServer(repInfo, csetId, rootCmPath);

            try
            {
                // Example: with cached changeset 120 and requested 125, the diff from 120 to 125
                // is applied to the stored tree of 120.
                DiffResult diffs = GetDifferences(repInfo, csetId, cachedCset, rootCmPath);

                // A null diff result reuses the cached tree unchanged.
                if (diffs == null)
                    return cachedTree.Tree;

                return DifferencesApplier.ApplyDifferences(
                    diffs.Diffs, cachedTree.Tree);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("The head tree {0} cannot be built using the cached tree {1} because of the following error, so the full tree will be obtained from the server. Error: {2} {3}",
                    csetId, cachedCset, ex.Message, ex.StackTrace);
                return GetFullTreeFromServer(repInfo, csetId, rootCmPath);
            }
        }

        static DiffResult GetDifferences(RepositoryInfo repInfo, long csetId, long cachedCset, string rootCmPath)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            DiffModifiers options =
                DiffModifiers.ReturnForApplying |
                DiffModifiers.IncludeChangedDirectories |
                DiffModifiers.UseSecuredTrees;

            // The repository root uses a whole-tree Diff, and any other root path uses
            // SubtreeDiff.
            if (rootCmPath == "/")
                return itemHandler.Diff(repInfo.Id, cachedCset, csetId, options);

            try
            {
                return itemHandler.SubtreeDiff(repInfo.Id, cachedCset, csetId, rootCmPath, options);
            }
            catch (Exception ex)
            {
                // A not-supported-method error is rethrown as a message naming the server. Other
                // errors are rethrown with their original stack, and BuildServerTree catches both
                // and falls back to the full tree.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw new Exception(string.Format(
                        "The current version of the server '{0}' doesn't support the partial readonly xlinks. Please upgrade the server.",
                        repInfo.Server));
                }

                throw;
            }
        }

        static TreeNode GetFullTreeFromServer(
            RepositoryInfo repInfo, long csetId, string rootCmPath)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            SerializedTreeNode serTree = itemHandler.GetChangesetTree(
                repInfo.Id, csetId, rootCmPath, TreeOptions.Recursive);

            // A null tree or null Data is reported as a missing changeset, formatted as
            // changeset@repspec.
            if (serTree == null || serTree.Data == null)
                throw new CmException("CHANGESET_DOESNTEXIST",
                    string.Format("{0}@{1}", csetId, repInfo.GetRepSpec()));

            return serTree.Data;
        }

        /// <summary>
        /// Walks the tree breadth-first from the root. The root itself is never tested as an xlink,
        /// only its descendants, and each xlink found is updated in place and appended to
        /// XlinkNodes in discovery order.
        /// </summary>
        static void ResolveXlinks(MountTreeContent<TreeNode> treeContent, RepositoryInfo repInfo)
        {
            if (!treeContent.Tree.HasChildren)
                return;

            Queue<TreeNode> nodesToFix = new Queue<TreeNode>();

            nodesToFix.Enqueue(treeContent.Tree);

            while (nodesToFix.Count > 0)
            {
                TreeNode node = nodesToFix.Dequeue();

                foreach (TreeNode child in node.Children)
                {
                    // Children are enqueued before the xlink test, so an xlink node that has
                    // children is also searched below.
                    if (child.HasChildren)
                        nodesToFix.Enqueue(child);

                    if (!XlinkTreeNode.IsXlinkNode(child))
                        continue;

                    XlinkTreeNode xlinkNode = (XlinkTreeNode)child;

                    xlinkNode.UpdateXlink(GetClientXlink(xlinkNode.Xlink, repInfo));

                    treeContent.XlinkNodes.Add(xlinkNode);
                }
            }
        }

        static ClientXlink GetClientXlink(Codice.CM.Common.Tree.Xlink xlink, RepositoryInfo parentRepInfo)
        {
            ClientXlink result = ClientXlink.Clone(xlink);

            // The repository spec is resolved against the parent repository, and the changeset id
            // is then looked up from the xlink's changeset GUID.
            result.RepSpec = XlinkResolver.Get().GetValidRepositorySpec(xlink, parentRepInfo);

            result.ChangesetId = TryGetChangesetId(result.RepSpec, result.ChangesetGuid);

            return result;
        }

        /// <summary>
        /// Any failure while resolving the repository or the changeset yields -1, the same value
        /// XlinksExpander stores for a failed xlink.
        /// </summary>
        static long TryGetChangesetId(RepositorySpec repSpec, Guid csetGuid)
        {
            try
            {
                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
                return XlinkResolver.Get().GetChangesetId(repInfo, csetGuid);
            }
            catch
            {
                return -1;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("HeadTree");
    }
}
