/*
 * Decides whether a workspace node and a tree node describe the same item. It compares revision
 * id, hash and repository, then the node kind: normal, xlink or transformed. After that it
 * compares the xlink settings or the transformed mount id. It also checks that an fs node's type
 * fits a server revision, and reports a mismatch as an error.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.Mount;

using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.Update
{
    internal static class UpdateNodesChecker
    {
        /// <summary>
        /// Checks run in order and the first difference wins: a missing workspace node or revision,
        /// then id, hash, repository, and finally kind. At the root of a partial update, a normal
        /// tree node over an xlink or transformed workspace node counts as equal. For example,
        /// workspace Xlink against tree Normal returns false at the root and true elsewhere.
        /// </summary>
        internal static bool AreDifferentNodes(
            WorkspaceTreeNode wkNode, TreeNode treeNode, MountPoint mMountPoint, bool bIsRootUpdateNode)
        {
            if ((wkNode == null) || (wkNode.RevInfo == null))
                return true;

            if (wkNode.RevInfo.Id != treeNode.RevInfo.Id)
                return true;

            if (wkNode.RevInfo.Hash != treeNode.RevInfo.Hash)
                return true;

            if (!wkNode.RepSpec.Equals(mMountPoint.RepSpec))
                return true;

            NodeType wkType = GetType(wkNode);
            NodeType treeType = GetType(treeNode);

            if (bIsRootUpdateNode && MathchNodeTypesForPartialUpdate(wkType, treeType))
                return false;

            if (wkType != treeType)
                return true;

            // Both nodes are normal and all revision data matched, so there is nothing further to
            // compare.
            if (wkType == NodeType.Normal)
                return false;

            if (wkType == NodeType.Xlink)
                return IsDifferentXlink(wkNode, treeNode);

            return IsDifferentTransformed(wkNode, treeNode);
        }

        internal static bool IsValidFsNodeType(RevisionInfo serverRev, FsNode fsNode)
        {
            return AreCompatibleTypes.RevisionAndFsNode(serverRev, fsNode,
                !SymlinkSupport.IsUnixOrEnabled());
        }

        internal static void AddNotValidFsNodeTypeError(
            string path, bool bIsDirectory, UpdateCommonData updData)
        {
            // A directory gets the key ending in FILE, and anything else the key ending in DIR.
            // The report entry is flagged as a file when bIsDirectory is false.
            CmClientException exc = new CmClientException(bIsDirectory ?
                "ITEM_ALREADY_EXISTS_ON_WK_WITH_DIFFERENT_TYPE_FILE" :
                "ITEM_ALREADY_EXISTS_ON_WK_WITH_DIFFERENT_TYPE_DIR",
                path);

            updData.MessageManager.
                NotifyRawException(exc, path);

            updData.Report.AddErrorLine(BuildUpdateReport.ExceptionError(exc,
                path, !bIsDirectory));
        }

        /// <summary>
        /// Skips the revision, hash and repository checks and looks only at node kind. For matching
        /// non-normal kinds, it then compares the transformed mount id.
        /// </summary>
        internal static bool AreDifferentFileNode(
            WorkspaceTreeNode wkNode, TreeNode treeNode)
        {
            NodeType wkType = GetType(wkNode);
            NodeType treeType = GetType(treeNode);

            if (wkType != treeType)
                return true;

            if (wkType == NodeType.Normal)
                return false;

            return IsDifferentTransformed(wkNode, treeNode);
        }

        static bool MathchNodeTypesForPartialUpdate(NodeType wkType, NodeType treeType)
        {
            if (treeType != NodeType.Normal)
                return false;

            return (wkType == NodeType.Xlink || wkType == NodeType.Transformed);
        }

        /// <summary>
        /// Both unresolved counts as equal, and exactly one unresolved counts as different. Only
        /// when both are resolved are their fields compared.
        /// </summary>
        static bool IsDifferentXlink(
            WorkspaceTreeNode wkTreeNode, TreeNode treeNode)
        {
            Xlink wkXlink = XlinkWorkspaceTreeNode.GetXlink(wkTreeNode);
            Xlink treeXlink = XlinkTreeNode.GetXlink(treeNode);

            if (ClientXlink.IsUnresolvedClientXlink(treeXlink))
                return !ClientXlink.IsUnresolvedClientXlink(wkXlink);

            if (ClientXlink.IsUnresolvedClientXlink(wkXlink))
                return true;

            return IsDifferentXlink(wkXlink, treeXlink);
        }

        /// <summary>
        /// The repository name is compared only for non-relative repositories. Servers are compared
        /// through ServerLocator only for non-relative servers. By that point both relative flags
        /// are known to be equal.
        /// </summary>
        static bool IsDifferentXlink(Xlink wkXlink, Xlink treeXlink)
        {
            if (wkXlink.GUID != treeXlink.GUID)
                return true;

            if (wkXlink.ChangesetGuid != treeXlink.ChangesetGuid)
                return true;

            if (wkXlink.Writable != treeXlink.Writable)
                return true;

            if (wkXlink.RelativeServer != treeXlink.RelativeServer)
                return true;

            if (wkXlink.RelativeRepository != treeXlink.RelativeRepository)
                return true;

            if (!wkXlink.RelativeRepository &&
                wkXlink.RepSpec.Name != treeXlink.RepSpec.Name)
            {
                return true;
            }

            return !wkXlink.RelativeServer &&
                   !ServerLocator.Get().AreSameServer(wkXlink.RepSpec.Server,
                        treeXlink.RepSpec.Server);
        }

        static bool IsDifferentTransformed(
            WorkspaceTreeNode wkTreeNode, TreeNode treeNode)
        {
            MountPointId wkId = TransformedWorkspaceTreeNode.GetTransformedMountId(wkTreeNode);
            MountPointId treeId = TransformedTreeNode.GetTransformedMountId(treeNode);

            return !wkId.Equals(treeId);
        }

        /// <summary>
        /// When a node is both transformed and an xlink, Transformed wins because it is checked
        /// first.
        /// </summary>
        static NodeType GetType(WorkspaceTreeNode node)
        {
            if (TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return NodeType.Transformed;

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return NodeType.Xlink;

            return NodeType.Normal;
        }

        static NodeType GetType(TreeNode node)
        {
            if (TransformedTreeNode.IsTransformedNode(node))
                return NodeType.Transformed;

            if (XlinkTreeNode.IsXlinkNode(node))
                return NodeType.Xlink;

            return NodeType.Normal;
        }

        enum NodeType
        {
            Normal,
            Xlink,
            Transformed
        };
    }
}
