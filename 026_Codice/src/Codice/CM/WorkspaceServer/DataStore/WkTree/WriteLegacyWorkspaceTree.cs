/*
 * Serializes a complete workspace tree into the older stream format. The stream holds a fixed
 * header string, a version byte, the loaded changeset id, a repository table, an owner (SEID)
 * table and the nodes in depth-first order, plus the transformer rules for versions that support
 * them. A first walk over the tree collects each distinct repository and owner, so that every node
 * can store them as small indices into those tables. The version byte is turned into options that
 * decide which optional fields each node record contains, so a reader must apply the same version
 * to parse it. Write always uses version 8; the testing entry point accepts any version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using NodeType = Codice.CM.WorkspaceServer.DataStore.NodeType;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public class WriteLegacyWorkspaceTree
    {
        /// <summary>
        /// Writes local info in one of three layouts: -1 alone when there is none, the UTC
        /// timestamp ticks alone when the version lacks local info, or ticks, hash and size when it
        /// has it. A null hash is stored as an empty string.
        /// </summary>
        public static void WriteFileLocalInfo(
            PlasticBinaryWriter writer,
            FileLocalInfo localInfo,
            LegacyWorkspaceTreeOptions.Options options)
        {
            if (localInfo == null)
            {
                writer.WriteInt64(-1);  // LastWriteTime
                return;
            }

            if (!LegacyWorkspaceTreeOptions.IsLocalInfoEnabled(options))
            {
                writer.WriteInt64(localInfo.UtcTimestamp.Ticks);
                return;
            }

            writer.WriteInt64(localInfo.UtcTimestamp.Ticks);

            string hash = (localInfo.Hash != null) ? localInfo.Hash : String.Empty;
            writer.WriteString(hash);

            writer.WriteInt64(localInfo.Size);
        }

        /// <summary>
        /// The protection value is written only for versions that need it; otherwise the record has
        /// no such field at all, not even a placeholder.
        /// </summary>
        public static void WriteFsProtection(
            PlasticBinaryWriter writer,
            int itemFsProtection,
            LegacyWorkspaceTreeOptions.Options options)
        {
            if (!LegacyWorkspaceTreeOptions.IsWorkspaceFsProtectionNeeded(options))
                return;

            writer.WriteInt32(itemFsProtection);
        }

        /// <summary>
        /// Writes the xlink fields in a fixed order and appends expansion rules only for versions
        /// that need them. The repository is stored as its position in repSpecs cast to short;
        /// WalkTree adds each xlink's repository to that list, so the lookup finds it.
        /// </summary>
        public static void WriteXlink(
            PlasticBinaryWriter writer,
            IList repSpecs,
            ClientXlink xlink,
            LegacyWorkspaceTreeOptions.Options options)
        {
            SerializedObjectManager.SerializeGUID(xlink.GUID, writer);
            writer.WriteString(xlink.Name);
            SerializedObjectManager.SerializeGUID(xlink.ChangesetGuid, writer);
            writer.WriteInt64(xlink.ChangesetId);
            writer.WriteString(xlink.Root);
            writer.WriteInt16((short)repSpecs.IndexOf(xlink.RepSpec));
            writer.WriteBool(xlink.RelativeRepository);
            writer.WriteBool(xlink.RelativeServer);

            if (!LegacyWorkspaceTreeOptions.AreXlinkExpansionRulesNeeded(options))
                return;

            TreeXlinkExpansionRules.Write(writer, xlink.ExpansionRules);
        }

        /// <summary>
        /// Creates or truncates filePath, writes the tree with the given version, and closes the
        /// file when done.
        /// </summary>
        public static void WriteUsingLegacyVersionForTesting(
            string filePath,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            byte legacyVersion)
        {
            using (FileStream stream = new FileStream(
                       filePath, FileMode.Create, FileAccess.Write))
            {
                WriteUsingVersion(
                    stream, wkTree, loadedChangesetId,
                    rules, legacyVersion);
            }
        }

        public const string TREE_HEADER = "Plastic SCM wktree file";

        internal static void Write(
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            FileStream file)
        {
            WriteUsingVersion(file, wkTree, loadedChangesetId,
                rules, 8);
        }

        static void WriteUsingVersion(
            FileStream fileStream,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            byte legacyVersion)
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(fileStream);

            writer.WriteString(TREE_HEADER);
            writer.WriteByte(legacyVersion);

            List<RepositorySpec> repSpecs = new List<RepositorySpec>();
            List<SEID> seids = new List<SEID>();
            // The tables must be complete before any node is written, because nodes refer to them
            // by index. WalkTree fills them in first-seen order.
            WalkTree(wkTree, repSpecs, seids);

            writer.WriteInt64(loadedChangesetId);

            RepSpecDataStore.WriteRepSpecs(writer, repSpecs);
            SeidDataStore.WriteSeids(writer, seids);

            LegacyWorkspaceTreeOptions.Options options =
                LegacyWorkspaceTreeOptions.GetOptionsFromVersion(legacyVersion);

            // Options are derived once and passed down, so every node in the tree uses the same
            // record layout.
            WriteNode(writer, wkTree, repSpecs, seids, options);

            if (!LegacyWorkspaceTreeOptions.IsTransformedRulesVersion(options))
                return;

            TransformedRulesDataStore.WriteRules(writer, rules);
        }

        /// <summary>
        /// Visits nodes in preorder, adding each unseen repository, including an xlink node's
        /// target repository, and each unseen non-null owner. Null owners are never added, and each
        /// List.Contains check is linear in the table size.
        /// </summary>
        static void WalkTree(
            WorkspaceTreeNode wkNode,
            List<RepositorySpec> repSpecs,
            List<SEID> seids)
        {
            if (!repSpecs.Contains(wkNode.RepSpec))
            {
                repSpecs.Add(wkNode.RepSpec);
            }

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
            {
                RepositorySpec xlinkRepSpec =
                    ((XlinkWorkspaceTreeNode)wkNode).Xlink.RepSpec;

                if (!repSpecs.Contains(xlinkRepSpec))
                {
                    repSpecs.Add(xlinkRepSpec);
                }
            }

            if (!seids.Contains(wkNode.RevInfo.Owner))
            {
                if (wkNode.RevInfo.Owner != null)
                    seids.Add(wkNode.RevInfo.Owner);
            }

            if (wkNode.Children == null)
                return;

            foreach (WorkspaceTreeNode child in wkNode.Children)
                WalkTree(child, repSpecs, seids);
        }

        static void WriteNode(
            PlasticBinaryWriter writer,
            WorkspaceTreeNode wkNode,
            IList repSpecs,
            IList seids,
            LegacyWorkspaceTreeOptions.Options options)
        {
            NodeType nodeType = 
                StorableNodeTranslator.GetNodeTypeFromInstanceType(wkNode);

            // The node type is not written as a separate field; it goes to GetStorableName
            // together with the name.
            string storeaWkNodeName = 
                StorableNodeTranslator.GetStorableName(wkNode.Name, nodeType);

            writer.WriteString(storeaWkNodeName);

            WriteFileLocalInfo(writer, wkNode.LocalInfo, options);

            writer.WriteInt16((short)repSpecs.IndexOf(wkNode.RepSpec));

            RevisionInfoDataStore.WriteRevisionInfo(
                writer, wkNode.RevInfo, seids,
                LegacyWorkspaceTreeOptions.AreRepositoryModulesNeeded(options));

            WriteFsProtection(writer, wkNode.ItemFsProtection, options);

            WriteExtraNodeFields(writer, wkNode, nodeType, repSpecs, options);

            // A null child list is written as a count of 0, the same as an empty one. Each record
            // is followed by its child count and then its children, so a root with two leaf
            // children yields root, 2, first child, 0, second child, 0.
            if (wkNode.Children == null)
            {
                writer.WriteUInt32(0);
                return;
            }

            writer.WriteUInt32((uint)wkNode.ChildrenCount);

            foreach (WorkspaceTreeNode child in wkNode.Children)
                WriteNode(writer, child, repSpecs, seids, options);
        }

        static void WriteExtraNodeFields(
            PlasticBinaryWriter writer,
            WorkspaceTreeNode node,
            NodeType type,
            IList repSpecs,
            LegacyWorkspaceTreeOptions.Options options)
        {
            // Normal nodes have no extra fields, transformed nodes add their mount point id, and
            // every other type is handled as an xlink node.
            if (type == NodeType.Normal)
                return;

            if (type == NodeType.Transformed)
            {
                MountPointId mountId = TransformedWorkspaceTreeNode.
                    GetTransformedMountId(node);

                MountPointIdSerializer.Serialize(mountId, writer);
                return;
            }

            ClientXlink xlink = (node as XlinkWorkspaceTreeNode).Xlink;

            WriteXlink(writer, repSpecs, xlink, options);
        }
    }
}
