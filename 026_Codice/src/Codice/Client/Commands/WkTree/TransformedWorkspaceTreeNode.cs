/*
 * Extends the workspace tree node with a transformed mount id. The static helpers test for or read
 * that id from any WorkspaceTreeNode, giving false or null for other node types.
 * Update.UpdateTransformedMountId sets it while flagging the node Changed and marking its
 * ancestors with IncludeChanges, like the base Update methods.
 */
using Codice.CM.Common;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.WkTree
{
    public class TransformedWorkspaceTreeNode : WorkspaceTreeNode
    {
        public MountPointId TransformedMountId
        {
            get { return mTransformedMountId; }
        }

        /// <summary>
        /// Reads through RevInfo, so it throws once the revision info is null, for example after
        /// Dispose.
        /// </summary>
        public object ItemId { get { return RevInfo.ItemId; } }

        public TransformedWorkspaceTreeNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            MountPointId transformedMountId,
            int fileIndex)
            : base(repSpec, revInfo, localInfo, name, itemFsProtection, fileIndex)
        {
            mTransformedMountId = transformedMountId;
        }

        public static bool IsTransformedNode(WorkspaceTreeNode node)
        {
            return node as TransformedWorkspaceTreeNode != null;
        }

        public static MountPointId GetTransformedMountId(WorkspaceTreeNode node)
        {
            TransformedWorkspaceTreeNode transformedNode = node as TransformedWorkspaceTreeNode;
            if (transformedNode == null)
                return null;

            return transformedNode.mTransformedMountId;
        }

        public static class Update
        {
            public static void UpdateTransformedMountId(
                TransformedWorkspaceTreeNode node, MountPointId mountId)
            {
                node.mTransformedMountId = mountId;
                node.mChange |= ChangeType.Changed;
                WorkspaceTreeNode.Update.MarkParentsAsIncludeChanges(node.Parent);
            }
        }

        MountPointId mTransformedMountId;
    }
}
