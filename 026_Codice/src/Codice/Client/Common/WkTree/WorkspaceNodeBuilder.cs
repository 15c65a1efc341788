using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Common.WkTree
{
    /// <summary>
    /// Chooses between standard, xlink and transformed workspace nodes. Every node built here gets
    /// NO_FILE_INDEX, unlike the cloner, which keeps the source FileIndex.
    /// </summary>
    public static class WorkspaceNodeBuilder
    {
        /// <summary>
        /// Creates a new node depending on what node and type should be created.
        /// </summary>
        /// <param name="repSpec"> Repository for the new node. </param>
        /// <param name="revInfo"> Revision of that node in the repository. Is used to infer if the node is checked out 
        ///                        using the BranchId</param>
        /// <param name="localInfo"> File info of the node in the working copy. </param>
        /// <param name="name"> Name of the node. </param>
        /// <param name="itemFsProtection"> File system protection of the file associated to the node. </param>
        /// <param name="transformedMountId"> MountPointId of the associated transformation if any. </param>
        /// <returns> New node of type Workspace with the given parameters. </returns>
        public static WorkspaceTreeNode CreateNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            MountPointId transformedMountId)
        {
            // A null mount id means no transformation, so a standard node is built.
            if (transformedMountId == null)
                return CreateStandardNode(repSpec, revInfo, localInfo, name, itemFsProtection);

            return CreateTransformedNode(repSpec, revInfo, localInfo, name, itemFsProtection, transformedMountId);
        }

        /// <summary>
        /// Creates a new node depending on what node and type should be created.
        /// </summary>
        /// <param name="repSpec"> Repository for the new node. </param>
        /// <param name="revInfo"> Revision of that node in the repository. Is used to infer if the node is checked out 
        ///                        using the BranchId</param>
        /// <param name="localInfo"> File info of the node in the working copy. </param>
        /// <param name="name"> Name of the node. </param>
        /// <param name="itemFsProtection"> File system protection of the file associated to the node. </param>
        /// <param name="xlink"> Xlink for this node if any. </param>
        /// <returns> New node of type Workspace with the given parameters. </returns>
        public static WorkspaceTreeNode CreateNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            ClientXlink xlink)
        {
            // A null xlink means a plain node, so a standard node is built.
            if (xlink == null)
                return CreateStandardNode(repSpec, revInfo, localInfo, name, itemFsProtection);

            return CreateXlinkNode(repSpec, revInfo, localInfo, name, itemFsProtection, xlink);
        }

        /// <summary>
        /// Creates a new xlink workspace tree node, that is a workspace node with an attached xlink.
        /// </summary>
        /// <param name="repSpec"> Repository for the new node. </param>
        /// <param name="revInfo"> Revision of that node in the repository. Is used to infer if the node is checked out 
        ///                        using the BranchId</param>
        /// <param name="localInfo"> File info of the node in the working copy. </param>
        /// <param name="name"> Name of the node. </param>
        /// <param name="itemFsProtection"> File system protection of the file associated to the node. </param>
        /// <param name="xlink"> Xlink information if this node represents an xlink. </param>
        /// <returns> New node of type Xlink Workspace with the given parameters. </returns>
        public static XlinkWorkspaceTreeNode CreateXlinkNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            ClientXlink xlink)
        {
            // Called directly, this still requires an xlink; the CreateNode overload only reaches
            // it with a non-null one.
            CmAssert.AssertIsNotNull(xlink, "An xlink node must have an xlink");
            return new XlinkWorkspaceTreeNode(
                repSpec, revInfo, localInfo, name, itemFsProtection, xlink,
                WorkspaceTreeNode.NO_FILE_INDEX);
        }

        /// <summary>
        /// Creates a new transformed workspace tree node, that is a workspace node with an attached transformer.
        /// </summary>
        /// <param name="repSpec"> Repository for the new node. </param>
        /// <param name="revInfo"> Revision of that node in the repository. Is used to infer if the node is checked out 
        ///                        using the BranchId</param>
        /// <param name="localInfo"> File info of the node in the working copy. </param>
        /// <param name="name"> Name of the node. </param>
        /// <param name="itemFsProtection"> File system protection of the file associated to the node. </param>
        /// <param name="transformedMountId"> Mount information of the transformer associated with this mount node. </param>
        /// <returns> New node of type Transformed Workspace with the given parameters. </returns>
        public static TransformedWorkspaceTreeNode CreateTransformedNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            MountPointId transformedMountId)
        {
            // Same rule as for xlink nodes: callers that skip CreateNode must still pass a mount
            // id.
            CmAssert.AssertIsNotNull(transformedMountId, "A transformer node must have a transformer mount Id");
            return new TransformedWorkspaceTreeNode(
                repSpec, revInfo, localInfo, name, itemFsProtection, transformedMountId,
                WorkspaceTreeNode.NO_FILE_INDEX);
        }

        /// <summary>
        /// Creates a new standard workspace tree node, that is a workspace node with no special links or transformers.
        /// </summary>
        /// <param name="repSpec"> Repository for the new node. </param>
        /// <param name="revInfo"> Revision of that node in the repository. Is used to infer if the node is checked 
        ///                        out using the BranchId</param>
        /// <param name="localInfo"> File info of the node in the working copy. </param>
        /// <param name="name"> Name of the node. </param>
        /// <param name="itemFsProtection"> File system protection of the file associated to the node. </param>
        /// <returns> New node of type Workspace with the given parameters. </returns>
        public static WorkspaceTreeNode CreateStandardNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection)
        {
            // A standard node has neither an xlink nor a mount id.
            return new WorkspaceTreeNode(
                repSpec, revInfo, localInfo, name,
                itemFsProtection, WorkspaceTreeNode.NO_FILE_INDEX);
        }
    }
}
