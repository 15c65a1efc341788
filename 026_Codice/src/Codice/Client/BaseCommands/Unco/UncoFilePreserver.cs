/*
 * Checks whether a file already on disk holds a revision's content and, if it does, keeps the
 * file, updating only its attributes and its workspace tree node. One entry point handles
 * checked-out files: it reuses the size and hash stored in the tree, provided the file is
 * unchanged since they were recorded. The other handles files with no tree data to rely on,
 * computing size and hash from disk. Both entry points return false for dynamic workspaces. On a
 * match both end in PreserveFile, which adjusts the file and writes a node carrying the write time
 * that the adjustment returns.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common.WkTree;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Unco
{
    static class UncoFilePreserver
    {
        /// <summary>
        /// Returns false, changing nothing, when the workspace is dynamic, the path has no tree
        /// node or no local info, or the file differs from its recorded local info.
        /// </summary>
        internal static bool TryPreserveCoSameDataContent(
            WorkspaceInfo wkInfo,
            string path,
            RevisionInfo revInfo,
            int fsProtection,
            ReadOnlySetter readOnlySetter,
            IWorkspaceTreeHandler treeHandler,
            IDiskHandler diskHandler)
        {
            if (wkInfo.IsDynamic)
                return false;

            WorkspaceTreeNode node = treeHandler.GetWorkspaceTree(wkInfo, path, false);

            if (node == null)
                return false;

            if (node.LocalInfo == null)
                return false;

            // The stored size and hash are reused only because the file has not changed since they
            // were recorded.
            if (ChangedFileChecker.IsChanged(node.LocalInfo, path, true))
                return false;

            // The repository spec and the transformed mount id come from the existing node, not
            // from the caller.
            PreserveFile(
                wkInfo,
                node.RepSpec,
                path,
                revInfo,
                node.LocalInfo.Size,
                node.LocalInfo.Hash,
                fsProtection,
                TransformedWorkspaceTreeNode.GetTransformedMountId(node),
                readOnlySetter,
                treeHandler);
            return true;
        }

        /// <summary>
        /// Nothing is read from the workspace tree here. The caller supplies the repository spec
        /// and the transformed mount id, and the content is verified against the revision using
        /// values computed from disk.
        /// </summary>
        internal static bool TryPreservePrivateFileContent(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string path,
            RevisionInfo revInfo,
            int fsProtection,
            MountPointId transformedMountId,
            ReadOnlySetter readOnlySetter,
            IWorkspaceTreeHandler treeHandler,
            IDiskHandler diskHandler)
        {
            if (wkInfo.IsDynamic)
                return false;

            long fileSize;
            string fileHash;

            // Symbolic links are compared only by the hash from CalcLinkInfo, whose size is still
            // stored in the node. Regular files compare size first, so hashing happens only when
            // sizes agree: a 10-byte file checked against a 12-byte revision returns false without
            // being hashed.
            if (revInfo.Type == EnumRevisionType.enSymLink)
            {
                diskHandler.CalcLinkInfo(path, out fileSize, out fileHash);
                if (revInfo.Hash != fileHash)
                    return false;
            }
            else
            {
                fileSize = diskHandler.GetFileSize(path);
                if (revInfo.Size != fileSize)
                    return false;

                fileHash = diskHandler.GetFileHashCode(path);
                if (revInfo.Hash != fileHash)
                    return false;
            }

            PreserveFile(
                wkInfo,
                repSpec,
                path,
                revInfo,
                fileSize,
                fileHash,
                fsProtection,
                transformedMountId,
                readOnlySetter,
                treeHandler);
            return true;
        }

        private static void PreserveFile(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string path,
            RevisionInfo revInfo,
            long fileSize,
            string fileHash,
            int fsProtection,
            MountPointId transformedMountId,
            ReadOnlySetter readOnlySetter,
            IWorkspaceTreeHandler treeHandler)
        {
            // The node has to be built after the file is adjusted, because the time returned by
            // AdjustFile becomes the node's last-write time. The result of
            // readOnlySetter.KeepWritable for this path and revision is passed as AdjustFile's
            // last argument.
            System.DateTime lastWriteTimeUtc = BaseServices.AdjustFile(
                path,
                revInfo,
                true,
                fsProtection,
                readOnlySetter.KeepWritable((path), revInfo));

            treeHandler.UpdateNode(
                wkInfo,
                WorkspaceNodeBuilder.CreateNode(
                    repSpec,
                    revInfo,
                    new FileLocalInfo(lastWriteTimeUtc, fileSize, fileHash),
                    path,
                    fsProtection,
                    transformedMountId));
        }
    }
}
