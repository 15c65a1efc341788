using System.IO;

using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static partial class WriteWorkspaceTree
    {
        /// <summary>
        /// Writes the nodes depth first, each node before its children, as ReadWorkspaceTree
        /// reads them back. Returns the offset in dataBuffer after the last node.
        /// </summary>
        static unsafe int WriteTreeNodes(
            WorkspaceTreeNode wkNode,
            byte[] dataBuffer,
            int dataOffset,
            RepositoryIndex repositoryIndex,
            NameIndex nameIndex,
            ShortStringIndex seidDataIndex,
            ShortStringIndex xlinkRootIndex,
            FileStream file)
        {
            // The fixed record and what always follows it (file info or child count) are kept
            // together in the buffer; WriteNode flushes on its own for mount ids and xlinks.
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                    RawWorkspaceTreeNode.SIZE + RawFileInfo.SIZE))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            fixed (byte* dataPtr = dataBuffer)
            {
                WriteNode(wkNode, dataPtr, dataBuffer, ref dataOffset,
                    repositoryIndex, nameIndex, seidDataIndex, xlinkRootIndex, file);
            }

            if (wkNode.Children == null)
                return dataOffset;

            foreach (WorkspaceTreeNode child in wkNode.Children)
            {
                dataOffset = WriteTreeNodes(child, dataBuffer, dataOffset,
                    repositoryIndex, nameIndex, seidDataIndex, xlinkRootIndex, file);
            }

            return dataOffset;
        }
    }
}
