/*
 * Deserializes workspace trees stored in legacy binary formats. Read picks the source stream, and
 * ReadFromStream then reads the loaded changeset id, the repository spec and seid tables, the root
 * node and, for versions that carry them, the transformer rules. ReadNode reads each node's fields
 * and recurses over its children in depth-first pre-order. BuildNode decodes the node type from
 * the stored name and reads any xlink or transformed data. The Options flags taken from the
 * version byte decide which optional fields are present, so every read must follow the stored
 * field order exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using NodeType = Codice.CM.WorkspaceServer.DataStore.NodeType;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static class ReadLegacyWorkspaceTree
    {
        /// <summary>
        /// The fs protection value is stored as an Int32 only in formats with WkFsProtection;
        /// otherwise nothing is read and -1 is returned.
        /// </summary>
        public static int ReadFsProtection(PlasticBinaryReader reader, LegacyWorkspaceTreeOptions.Options options)
        {
            if (LegacyWorkspaceTreeOptions.IsWorkspaceFsProtectionNeeded(options))
                return reader.ReadInt32();

            return -1;
        }

        /// <summary>
        /// Reads Int64 ticks first, and -1 means no local info, so nothing more is read for it.
        /// Formats without FileLocalInfo stop after the timestamp and get size 0 and no hash.
        /// </summary>
        public static FileLocalInfo ReadFilelocalInfo(
            PlasticBinaryReader reader, LegacyWorkspaceTreeOptions.Options options)
        {
            long time = reader.ReadInt64();
            if (time == -1)
                return null;

            DateTime timestamp = new DateTime(time);

            if (!LegacyWorkspaceTreeOptions.IsLocalInfoEnabled(options))
                return new FileLocalInfo(timestamp, 0, null);

            string hash = reader.ReadString();
            long size = reader.ReadInt64();

            return new FileLocalInfo(timestamp, size, hash);
        }

        /// <summary>
        /// The field order is fixed by the stored format. The repository spec is an Int16 index
        /// into the repSpecs table read earlier, and expansion rules follow only from version 3 on.
        /// </summary>
        public static ClientXlink ReadXlink(PlasticBinaryReader reader, IList repSpecs,
            LegacyWorkspaceTreeOptions.Options options)
        {
            ClientXlink xlink = new ClientXlink();

            xlink.GUID = SerializedObjectManager.DeserializeGUID(reader);
            xlink.Name = reader.ReadString();
            xlink.ChangesetGuid = SerializedObjectManager.DeserializeGUID(reader);
            xlink.ChangesetId = reader.ReadInt64();
            xlink.Root = reader.ReadString();
            xlink.RepSpec = repSpecs[reader.ReadInt16()] as RepositorySpec;
            xlink.RelativeRepository = reader.ReadBoolean();
            xlink.RelativeServer = reader.ReadBoolean();

            if (!LegacyWorkspaceTreeOptions.AreXlinkExpansionRulesNeeded(options))
                return xlink;

            xlink.ExpansionRules = TreeXlinkExpansionRules.Read(reader);

            return xlink;
        }

        internal static Result Read(
            byte version,
            int treeSize,
            FileStream fileStream,
            byte[] dataBuffer,
            int dataOffset,
            int dataSize,
            IWorkspaceRevisionInfoCache revisionCache)
        {
            // When the whole tree is already in dataBuffer it is read from memory, using the bytes
            // from dataOffset up to dataSize. Otherwise the file is moved to dataOffset and read
            // directly.
            if (dataSize == treeSize)
            {
                using (MemoryStream stream = new MemoryStream(dataBuffer, dataOffset, dataSize - dataOffset))
                {
                    return ReadFromStream(
                        version,
                        stream,
                        revisionCache);
                }
            }

            fileStream.Position = dataOffset;

            return ReadFromStream(
                version,
                fileStream,
                revisionCache);
        }

        /// <summary>
        /// Holds the root node, the changeset id read first, and the transformer rules, which are
        /// null for formats that do not store them.
        /// </summary>
        internal struct Result
        {
            internal readonly WorkspaceTreeNode WorkspaceTree;
            internal readonly long LoadedChangesetId;
            internal readonly List<ExtendedTransformerRule> TransformerRules;

            internal Result(WorkspaceTreeNode wkTree, long csetId, List<ExtendedTransformerRule> rules)
            {
                WorkspaceTree = wkTree;
                LoadedChangesetId = csetId;
                TransformerRules = rules;
            }
        }

        static Result ReadFromStream(
            byte version,
            Stream stream,
            IWorkspaceRevisionInfoCache revisionCache)
        {
            PlasticBinaryReader reader = new PlasticBinaryReader(stream);

            try
            {
                // The stream starts with the changeset id, followed by the two tables that nodes
                // refer to by index.
                long loadedChangesetId = reader.ReadInt64();

                IList repSpecs = RepSpecDataStore.ReadRepSpecs(reader);

                IList seids = SeidDataStore.ReadSeids(reader);

                LegacyWorkspaceTreeOptions.Options options =
                    LegacyWorkspaceTreeOptions.GetOptionsFromVersion(version);

                WorkspaceTreeNode wkTree = ReadNode(
                    reader, repSpecs, seids, revisionCache, options);

                List<ExtendedTransformerRule> rules = null;

                if (LegacyWorkspaceTreeOptions.IsTransformedRulesVersion(options))
                {
                    rules = TransformedRulesDataStore.ReadRules(
                        reader, LegacyWorkspaceTreeOptions.NeedFailWithTransformerRules(options));
                }

                return new Result(wkTree, loadedChangesetId, rules);
            }
            finally
            {
                // Close also closes the underlying stream, so the file stream passed to Read
                // ends up closed.
                reader.Close();
            }
        }

        static WorkspaceTreeNode ReadNode(
            PlasticBinaryReader reader,
            IList repSpecs,
            IList seids,
            IWorkspaceRevisionInfoCache cache,
            LegacyWorkspaceTreeOptions.Options options)
        {
            string name = reader.ReadString();
            FileLocalInfo localInfo = ReadFilelocalInfo(reader, options);
            // The repository spec is stored as an Int16 index into the table read by
            // ReadFromStream.
            RepositorySpec repSpec = repSpecs[reader.ReadInt16()] as RepositorySpec;
            RevisionInfo revInfo = RevisionInfoDataStore.ReadRevisionInfo(
                reader,
                cache,
                repSpec,
                seids,
                LegacyWorkspaceTreeOptions.AreRepositoryModulesNeeded(options));

            // Arguments are evaluated left to right, so the fs protection value is read before
            // BuildNode reads any xlink or transformed data; reading them in another order would
            // shift every later field.
            WorkspaceTreeNode wkNode = BuildNode(
                reader,
                name,
                localInfo,
                repSpec,
                repSpecs,
                revInfo,
                ReadFsProtection(reader, options),
                options);
            // A node's children follow it as a count and then each child's full subtree, read
            // recursively.
            uint numChildren = reader.ReadUInt32();
            if (numChildren == 0)
            {
                return wkNode;
            }

            wkNode.InitChildrenWithKnownSize((int)numChildren);
            for (int i = 0; i < numChildren; ++i)
            {
                WorkspaceTreeNode wkChild = ReadNode(reader, repSpecs, seids, cache, options);
                WorkspaceTreeNode.Raw.AddChild(wkNode, wkChild);
            }

            return wkNode;
        }

        static WorkspaceTreeNode BuildNode(
            PlasticBinaryReader reader,
            string name,
            FileLocalInfo localInfo,
            RepositorySpec repSpec,
            IList repSpecs,
            RevisionInfo revInfo,
            int itemFsProtection,
            LegacyWorkspaceTreeOptions.Options options)
        {
            // The node type is encoded in the stored name, and GetCleanName removes that encoding.
            NodeType nodeType = StorableNodeTranslator.GetNodeTypeFromName(name);
            name = StorableNodeTranslator.GetCleanName(name, nodeType);

            // Older formats lack hash and size in the local info, so they are taken from the
            // revision; directories, nodes without a revision and nodes saved without local info
            // keep none.
            if (!LegacyWorkspaceTreeOptions.IsLocalInfoEnabled(options))
            {
                if (revInfo == null || revInfo.Type == EnumRevisionType.enDirectory
                    || localInfo == null)
                {
                    localInfo = null;
                }
                else
                {
                    // localInfo is not null here, so its timestamp is kept.
                    localInfo = new FileLocalInfo(
                        localInfo.UtcTimestamp, revInfo.Size, revInfo.Hash);
                }
            }

            switch(nodeType)
            {
                case NodeType.Normal:
                    return WorkspaceNodeBuilder.CreateStandardNode(
                        repSpec, revInfo, localInfo, name, itemFsProtection);

                case NodeType.ReadonlyXlink:
                case NodeType.WritableXlink:
                    ClientXlink xlink = ReadXlink(reader, repSpecs, options);

                    xlink.Writable = nodeType == NodeType.WritableXlink;

                    return WorkspaceNodeBuilder.CreateXlinkNode(
                        repSpec, revInfo, localInfo, name, itemFsProtection, xlink);

                // Transformed nodes are rejected for versions below 7, where
                // FailWithTransformerRules is set.
                case NodeType.Transformed:
                    if (LegacyWorkspaceTreeOptions.NeedFailWithTransformerRules(options))
                    {
                        throw new NotSupportedException(
                            "Not supported version for transformed node.");
                    }

                    return WorkspaceNodeBuilder.CreateTransformedNode(
                        repSpec, revInfo, localInfo, name, itemFsProtection,
                        MountPointIdSerializer.Deserialize(reader));
            }

            // Reached only for a NodeType that none of the cases above handle.
            throw new NotSupportedException(string.Format(
                "Not supported NodeType {0}", nodeType));
        }
    }
}
