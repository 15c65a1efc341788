/*
 * Builds the configuration tree of the workspace root at a given changeset, with xlinked
 * repositories grafted into it. GetConfigurationTree finds the root repository and builds a root
 * mount point, and GetConfigurationTreeForMount loads the tree at "/". ExpandXlinks and
 * ExpandXlink then recurse through each xlink node. For each one they load the xlinked
 * repository's tree at the xlink's changeset and root, expand that tree's own xlinks first, and
 * then move its root's children under the xlink node. When an xlink fails to resolve, the failure
 * is recorded on that xlink's XlinkInfo and the rest of the tree is still built.
 */
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Trees;
using Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree;

using System.Collections.Generic;
using System.Collections;
using System;

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    public class ChangesetTreeSolver
    {
        public static ConfigurationTreeNode GetConfigurationTree(
            WorkspaceInfo wkInfo, int changeset)
        {
            // With no root target there is nothing to load, so null is returned instead of a tree.
            TargetInfo rootTarget = TargetSolver.GetRootTargetInfo(wkInfo);

            if (rootTarget == null)
                return null;

            MountPoint mount = MountPoint.BuildWorkspaceRootMountPoint(
                rootTarget.Repository.GetRepSpec());

            return GetConfigurationTreeForMount(
                wkInfo, mount, rootTarget.Repository, changeset);
        }

        public static ConfigurationTreeNode
            GetConfigurationTreeForMount(
                WorkspaceInfo wkInfo, MountPoint mount,
                RepositoryInfo repInfo, int changeset)
        {
            // Loading starts at path "/". A null result, meaning nothing was loaded for this
            // changeset, is passed up as null.
            MountTreeContent<ConfigurationTreeNode> treeContent =
                TargetTreeLoader.GetTargetConfigurationTree(
                    wkInfo, mount, repInfo, changeset, "/");

            if (treeContent == null)
                return null;

            HeadTreeContent<ConfigurationTreeNode> headContent =
                new HeadTreeContent<ConfigurationTreeNode>();

            headContent.Tree = treeContent.Tree;

            // Xlink nodes are expanded in place, so the tree returned below already holds the
            // grafted xlinked content.
            ExpandXlinks(
                wkInfo,
                mount.Id,
                treeContent.XlinkNodes,
                headContent.Xlinks);

            return headContent.Tree;
        }

        static void ExpandXlinks(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            System.Collections.Generic.IList<
                ConfigurationTreeNode> xlinkNodes,
            System.Collections.Generic.IList<XlinkInfo> resolvedXlinks)
        {
            foreach (ConfigurationTreeNode node in xlinkNodes)
            {
                XlinkInfo resolvedXlinkInfo = new XlinkInfo();
                resolvedXlinkInfo.Xlink = node.Xlink;
                // The nested mount id is derived from the xlink GUID and the mount id of the tree
                // that holds the xlink, so xlinks inside xlinks get ids chained through every
                // enclosing mount.
                resolvedXlinkInfo.MountId = MountPointId.BuildForXlink(
                    resolvedXlinkInfo.Xlink.GUID, mountId);

                try
                {
                    ExpandXlink(
                        wkInfo,
                        resolvedXlinkInfo.MountId,
                        node,
                        resolvedXlinks);
                }
                catch (Exception e)
                {
                    // Some problem when resolving the xlink, but we want to show as
                    // much info as possible to the users, so we add the xlink
                    // in herit state and no tree to build it.
                    resolvedXlinkInfo.Xlink.ChangesetId = -1; // -1 stands for orphan xlink root

                    // For the moment, we store the exception in the Xlink info
                    // This is only used to show information in the GUI.
                    resolvedXlinkInfo.ResolutionError = e;
                }

                // This runs after ExpandXlink returns, so any nested xlinks it resolved appear in
                // the list before the xlink that contains them; failed xlinks are added as well.
                resolvedXlinks.Add(resolvedXlinkInfo);
            }
        }

        static void ExpandXlink(
            WorkspaceInfo wkInfo,
            MountPointId xlinkMountId,
            ConfigurationTreeNode xlinkNode,
            System.Collections.Generic.IList<XlinkInfo> resolvedXlinks)
        {
            ClientXlink xlink = xlinkNode.Xlink;

            RepositoryInfo repositoryInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(
                    xlink.RepSpec);

            MountTreeContent<ConfigurationTreeNode> treeContent =
                TargetTreeLoader.GetTargetConfigurationTree(
                    wkInfo, xlinkNode.Mount, repositoryInfo, xlink.ChangesetId,
                    xlink.Root);

            // The message pairs changeset and repository spec, e.g. changeset 12 of spec r gives
            // "12@r". ExpandXlinks catches this and keeps the xlink node without children.
            if (treeContent == null)
                throw new CmException(
                    "CHANGESET_DOESNTEXIST",
                    string.Format("{0}@{1}", xlink.ChangesetId, xlink.RepSpec));

            // Nested xlinks are expanded while their nodes still sit in the xlinked tree, before
            // that tree's children are moved under xlinkNode.
            ExpandXlinks(wkInfo, xlinkMountId, treeContent.XlinkNodes, resolvedXlinks);

            ConfigurationTreeNode xlinkRoot = treeContent.Tree;
            xlinkNode.SetHeadXlinkRooRevision(xlinkRoot.RevInfo);

            if (!xlinkRoot.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in xlinkRoot.Children)
                xlinkNode.AddChild(child);
        }
    }
}
