/*
 * Applies changes from a set of workspace tree nodes to an existing binary tree file in place,
 * instead of rewriting the whole file. Update reads the header plus the repository and owner
 * tables, seeds two indexes with them in stored order, stamps the new loaded changeset id, and
 * then overwrites each node's fixed-size record at that node's recorded file position. Rewriting a
 * node can register a repository or owner that is not yet in the tables. Only in that case are the
 * tables rewritten from the repository offset and the header rewritten at the start of the file.
 * The file stream and one shared byte buffer pass through every step, and the steps reposition the
 * stream between reads and writes.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static class UpdateWorkspaceTree
    {
        internal static void Update(
            List<WorkspaceTreeNode> nodesToUpdate,
            long loadedChangesetId,
            System.IO.FileStream file,
            byte[] dataBuffer)
        {
            // With no nodes to change, the tables cannot grow, so only the changeset field is
            // rewritten.
            if (nodesToUpdate.Count == 0)
            {
                UpdateChangesetId(file, (int)loadedChangesetId);
                return;
            }

            List<RawRepository> repositories;
            List<SEID> seids;

            // ReadHeaders reads from the stream's current position and does not seek first, so the
            // stream must already be at the start of the file here.
            ReadWorkspaceTree.Headers readHeaders = ReadHeaders(
                file, dataBuffer, out repositories, out seids);

            // Seeding in stored order gives each existing repository and owner the same index it
            // already has on disk, so node records that are not touched still refer to the right
            // entries.
            WriteWorkspaceTree.RepositoryIndex repositoryIndex =
                new WriteWorkspaceTree.RepositoryIndex(repositories.Count);
            foreach (var repo in repositories)
                repositoryIndex.GetRepositoryIndex(repo.Spec, repo.Id);

            WriteWorkspaceTree.ShortStringIndex seidDataIndex =
                new WriteWorkspaceTree.ShortStringIndex(seids.Count);
            foreach (var sei in seids)
                seidDataIndex.GetIndex(sei.Data);

            UpdateChangesetId(file, (int)loadedChangesetId);

            foreach (WorkspaceTreeNode node in nodesToUpdate)
            {
                UpdateWorkspaceTreeNode(
                    node,
                    file,
                    dataBuffer,
                    repositoryIndex,
                    seidDataIndex);
            }

            // Equal counts mean no node added a repository or owner to either index, so the stored
            // tables and header are still correct as they are.
            if (repositories.Count == repositoryIndex.Values.Count
                && seids.Count == seidDataIndex.Values.Count)
                return;

            // The rewritten header is built from readHeaders, so the new id must be copied in
            // here; otherwise the header rewrite would put back the old value that
            // UpdateChangesetId already replaced.
            readHeaders.LoadedChangesetId = (int)loadedChangesetId;
            RewriteHeadersRepositoriesAndSeids(
                readHeaders,
                repositoryIndex,
                seidDataIndex,
                file,
                dataBuffer);
        }

        /// <summary>
        /// Writes the id as a 32-bit value at the fixed header offset, leaving the stream just
        /// after it.
        /// </summary>
        static void UpdateChangesetId(FileStream file, int loadedChangesetId)
        {
            //UPDATE THE LOADED CHANGESET ON THE FILE
            PlasticBinaryWriter writer = new PlasticBinaryWriter(file);

            try
            {
                file.Seek(WriteWorkspaceTree.Headers.LoadedChangesetIdOffset, SeekOrigin.Begin);
                writer.WriteInt32(loadedChangesetId);
            }
            finally
            {
                // Flushed, not closed: closing the writer would close the file, which the node
                // updates still write to.
                writer.Flush();
            }
        }

        static unsafe void UpdateWorkspaceTreeNode(
            WorkspaceTreeNode wkNode,
            FileStream file,
            byte[] dataBuffer,
            WriteWorkspaceTree.RepositoryIndex repositoryIndex,
            WriteWorkspaceTree.ShortStringIndex seidDataIndex)
        {
            int writeCount = 0;
            file.Seek(wkNode.FileIndex, SeekOrigin.Begin);

            // The stored record is read first because the rebuilt record keeps its NameIndex, and
            // the name table is not rewritten by this update.
            file.Read(dataBuffer, 0, RawWorkspaceTreeNode.SIZE);
            MountPointId mountId =
                TransformedWorkspaceTreeNode.GetTransformedMountId(wkNode);

            // The xlink lookup is skipped for transformed nodes, so GetNodeType receives at most
            // one of mountId and xlink as non-null.
            ClientXlink xlink = mountId != null ?
                null :
                XlinkWorkspaceTreeNode.GetXlink(wkNode);

            fixed (byte* pData = dataBuffer)
            { 
                RawWorkspaceTreeNode rawNode =
                    *((RawWorkspaceTreeNode*)pData);

                // Repository and owner indices come from the shared indexes, which is how a node
                // can add entries that later force the tables to be rewritten.
                rawNode = WriteWorkspaceTree.BuildRawWorkspaceTreeNode(
                    wkNode,
                    WriteWorkspaceTree.GetNodeType(
                        mountId, xlink, wkNode.RevInfo.Type),
                    repositoryIndex.GetRepositoryIndex(
                        wkNode.RepSpec, wkNode.RevInfo.RepId),
                    rawNode.NameIndex,
                    seidDataIndex.GetIndex(wkNode.RevInfo.Owner.Data));

                RawWorkspaceTreeNode* pNode =
                    (RawWorkspaceTreeNode*)pData;
                *pNode = rawNode;

                writeCount += RawWorkspaceTreeNode.SIZE;

                // File nodes carry a local-info block right after the record. A file node
                // therefore writes SIZE + RawFileInfo.SIZE bytes and any other node only SIZE
                // bytes, so dataBuffer must hold both.
                if (rawNode.Type == Codice.Utils.NodeType.FILE)
                {
                    int localInfoOffset = RawWorkspaceTreeNode.SIZE;
                    WriteWorkspaceTree.WriteFileLocalInfo(
                        wkNode.LocalInfo, pData, ref localInfoOffset);

                    writeCount += RawFileInfo.SIZE;
                }
            }

            // The earlier Read moved the stream forward, so it must seek back to overwrite the
            // same record.
            file.Seek(wkNode.FileIndex, SeekOrigin.Begin);

            file.Write(dataBuffer, 0, writeCount);
        }

        static unsafe ReadWorkspaceTree.Headers ReadHeaders(
            FileStream file,
            byte[] dataBuffer,
            out List<RawRepository> repositories,
            out List<SEID> seids)
        {
            int fileLen = (int)file.Length;

            int actuallyRead = file.Read(
                dataBuffer,
                0, //buffer offset
                WriteWorkspaceTree.Headers.SIZE);

            // The header structure is read at byte 25 of the buffer rather than at 0. dataOffset
            // then moves past it, so later decoding starts after the header.
            int dataOffset = 25;

            fixed (byte* pData = dataBuffer)
            { 
                ReadWorkspaceTree.Headers longHeaders =
                    *((ReadWorkspaceTree.Headers*)(pData + dataOffset));
                dataOffset += ReadWorkspaceTree.Headers.SIZE;

                file.Position = longHeaders.RepositoryOffset;

                // Both readers share dataOffset and actuallyRead by reference, so owner decoding
                // resumes exactly where repository decoding stopped.
                repositories = ReadWorkspaceTree.ReadRepositories(
                    longHeaders.SeidDataOffset, pData,
                    dataBuffer, ref dataOffset,
                    ref actuallyRead, file, fileLen);

                seids = ReadWorkspaceTree.ReadSeids(
                    pData, dataBuffer, ref dataOffset,
                    ref actuallyRead, file, fileLen);

                return longHeaders;
            }
        }

        /// <summary>
        /// Rewrites the repository and owner tables in place starting at RepositoryOffset, then
        /// writes a fresh header at position 0. SeidDataOffset is the only offset recomputed; the
        /// others are copied from the stored header.
        /// </summary>
        static void RewriteHeadersRepositoriesAndSeids(
            ReadWorkspaceTree.Headers readHeaders,
            WriteWorkspaceTree.RepositoryIndex repositoryIndex,
            WriteWorkspaceTree.ShortStringIndex seidDataIndex,
            FileStream file,
            byte[] dataBuffer)
        {
            WriteWorkspaceTree.Headers headersToWrite =
                WriteWorkspaceTree.BuildHeadersToWrite();
            headersToWrite.NamesOffset = readHeaders.NamesOffset;
            headersToWrite.LoadedChangesetId = readHeaders.LoadedChangesetId;
            headersToWrite.TransformerRulesOffset = readHeaders.TransformerRulesOffset;
            headersToWrite.XlinkRootsOffset = readHeaders.XlinkRootsOffset;
            headersToWrite.RepositoryOffset = readHeaders.RepositoryOffset;

            file.Position = readHeaders.RepositoryOffset;

            int writeCount = 0;
            writeCount = WriteWorkspaceTree.WriteRepositoryIndex(
                repositoryIndex.Values, dataBuffer, writeCount, file);
            // The writers return the count of bytes still pending in dataBuffer, so the owner
            // table starts at the stream position plus that count. For example, position 5096 with
            // 120 pending bytes gives 5216.
            headersToWrite.SeidDataOffset = writeCount + (int)file.Position;
            writeCount = WriteWorkspaceTree.WriteStringIndex(
                seidDataIndex.Values, dataBuffer, writeCount, file);

            // After the tables the stream is away from 0, so the pending table bytes are written
            // first. writeCount is then reused as the header length before seeking to the start.
            if (file.Position != 0)
            {
                if (writeCount > 0)
                    file.Write(dataBuffer, 0, writeCount);

                writeCount = WriteWorkspaceTree.Headers.SIZE;
                file.Position = 0;
            }

            // The header is serialized into the start of dataBuffer and written over the first
            // Headers.SIZE bytes of the file.
            WriteWorkspaceTree.WriteHeaders(ref headersToWrite, dataBuffer);
            file.Write(dataBuffer, 0, writeCount);
        }
    }
}
