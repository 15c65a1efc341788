/*
 * Writes a node tree to a binary stream and reads it back either as plain tree nodes or as
 * configuration nodes bound to mount points. The stream holds an Int16 version, the root path, the
 * nodes in depth-first preorder, then the SEID table the serializer filled while the nodes were
 * written. Each node carries a status byte whose flags decide which optional fields follow, so the
 * writer and DeserializeNodeInfo must keep the same field order. Readers reject a stream whose
 * header does not match the requested root path, gather every revision info while walking the
 * tree, and resolve their Owner fields once the trailing SEID array has been read.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.Trees
{
    public static class LocalTreeSerializator
    {
        public static void Serialize(
            PlasticBinaryWriter writer,
            string rootCmPath,
            TreeNode node)
        {
            // This header is what IsValidContent checks on load; a different root path makes the
            // whole file unusable.
            writer.WriteInt16(CurrentVersion);
            writer.WriteString(rootCmPath);

            Hashtable seids = new Hashtable();
            SerializedObjectManager serializator = new SerializedObjectManager(seids, true, true);
            SerializationHelper serializatorHelper = new SerializationHelper();

            SerializeTreeNode(writer, serializator, node);

            serializatorHelper.SerializeSEIDHashtable(seids, writer);
        }

        internal static MountTreeContent<TreeNode> DeserializeAsTreeNode(
            string rootCmPath,
            PlasticBinaryReader reader)
        {
            // Returns null when the version is unknown or the stored root path differs from the
            // requested one; only the header has been read at that point.
            if (!IsValidContent(rootCmPath, reader))
                return null;

            SerializedObjectManager serializator = new SerializedObjectManager(null, true, true);
            SerializationHelper serializatorHelper = new SerializationHelper();

            List<RevisionInfo> revInfos = new List<RevisionInfo>();

            MountTreeContent<TreeNode> result = new MountTreeContent<TreeNode>();

            // Xlink nodes found during the recursive read are appended to result.XlinkNodes as
            // they are met.
            result.Tree = DeserializeTreeNode(
                reader, serializator, revInfos, result.XlinkNodes);

            SEID[] seids = serializatorHelper.DeserializeSEIDArray(reader);

            // Owner values can only be resolved here, because the SEID array follows the full tree
            // in the stream.
            ResolveSeids(revInfos, serializatorHelper, seids);

            return result;
        }

        internal static MountTreeContent<ConfigurationTreeNode> DeserializeAsConfigurationNode(
            MountPoint mount,
            string rootCmPath,
            PlasticBinaryReader reader)
        {
            if (!IsValidContent(rootCmPath, reader))
                return null;

            SerializedObjectManager serializator = new SerializedObjectManager(null, true, true);
            SerializationHelper serializatorHelper = new SerializationHelper();

            List<RevisionInfo> revInfos = new List<RevisionInfo>();

            MountTreeContent<ConfigurationTreeNode> result = new MountTreeContent<ConfigurationTreeNode>();

            result.Tree = DeserializeConfigurationNode(mount, reader,
                serializator, revInfos, result.XlinkNodes);

            SEID[] seids = serializatorHelper.DeserializeSEIDArray(reader);

            ResolveSeids(revInfos, serializatorHelper, seids);

            return result;
        }

        static bool IsValidContent(string rootCmPath, PlasticBinaryReader reader)
        {
            short version = reader.ReadInt16();

            // Version 2 files carry no root path, so they are accepted only for the root "/"; for
            // example, a request for "/src" against a version 2 file returns false.
            if (version == PreviousVersionWithoutRootCmPath)
                return rootCmPath == "/";

            // Any other version is rejected before the root path string is read.
            if (version != CurrentVersion)
                return false;

            string serializedRootCmPath = reader.ReadString();

            return rootCmPath == serializedRootCmPath;
        }

        static TreeNode DeserializeTreeNode(
            PlasticBinaryReader reader,
            SerializedObjectManager serializator,
            List<RevisionInfo> revInfos,
            IList<TreeNode> xlinkNodes)
        {
            DeserializationNodeInfo info = DeserializeNodeInfo(
                reader, serializator, revInfos);
            
            // For an xlink the plain node is wrapped, and the wrapper is the node that receives
            // children and is recorded in xlinkNodes.
            TreeNode result = new TreeNode(info.Name, info.RevInfo, info.FsProtection);

            if (info.Xlink != null)
            {
                result = new XlinkTreeNode(result, info.Xlink);
                xlinkNodes.Add(result);
            }

            // Children are read recursively in the same preorder they were written; ChildrenCount
            // stays 0 when the status has no children flag.
            for (int i = 0; i < info.ChildrenCount; i++)
            {
                result.AddChildWithoutChecks(DeserializeTreeNode(
                    reader, serializator, revInfos, xlinkNodes));
            }

            return result;
        }

        static ConfigurationTreeNode DeserializeConfigurationNode(
            MountPoint mount,
            PlasticBinaryReader reader,
            SerializedObjectManager serializator,
            List<RevisionInfo> revInfos,
            IList<ConfigurationTreeNode> xlinkNodes)
        {
            DeserializationNodeInfo info = DeserializeNodeInfo(
                reader, serializator, revInfos);

            // An xlink gets a new mount point built from the xlink GUID and the current mount id;
            // because mount is reassigned before the child loop, every descendant inherits the
            // xlinked mount.
            if (info.Xlink != null)
            {
                mount = new MountPoint(MountPointId.BuildForXlink(
                    info.Xlink.GUID, mount.Id), info.Xlink.RepSpec);
            }

            ConfigurationTreeNode node = new ConfigurationTreeNode(info.Name,
                info.RevInfo, mount, null, info.Xlink, info.FsProtection, false);

            if (node.IsXlink)
                xlinkNodes.Add(node);

            for (int i = 0; i < info.ChildrenCount; i++)
            {
                node.AddChild(DeserializeConfigurationNode(
                    mount, reader, serializator, revInfos, xlinkNodes));
            }

            return node;
        }

        static void SerializeTreeNode(
            PlasticBinaryWriter writer, 
            SerializedObjectManager serializator,
            TreeNode node)
        {
            // The status byte is written first so the reader knows which of the optional
            // protection, xlink and child count fields follow.
            NodeSerializationStatus status = LocalTreeSerializationStatus.GetStatus(node);

            writer.WriteByte((byte)status);
            writer.WriteString(node.Name);

            if (LocalTreeSerializationStatus.HasFsProtection(status))
                writer.WriteInt32(node.ItemFSProtection);

            if (LocalTreeSerializationStatus.IsXlink(status))
            {
                // The node's xlink is cast to ClientXlink only to get its changeset id, which is
                // written right after the xlink itself.
                ClientXlink xlink = (ClientXlink)XlinkTreeNode.GetXlink(node);
                SerializedObjectManager.SerializeXlink(XlinkTreeNode.GetXlink(node), writer);
                writer.WriteInt64(xlink.ChangesetId);
            }

            serializator.SerializeRevisionInfo(node.RevInfo, writer);

            // Leaf statuses write no child count at all, matching the reader, which only reads the
            // count when the flag is set.
            if (!LocalTreeSerializationStatus.HasChildren(status))
                return;

            writer.WriteInt32(node.ChildrenCount);

            foreach (TreeNode _child in node.Children)
            {
                SerializeTreeNode(writer, serializator, _child);
            }
        }

        static DeserializationNodeInfo DeserializeNodeInfo(
            PlasticBinaryReader reader,
            SerializedObjectManager serializator,
            List<RevisionInfo> revInfos)
        {
            DeserializationNodeInfo info = new DeserializationNodeInfo();

            NodeSerializationStatus status = (NodeSerializationStatus)reader.ReadByte();

            info.Name = reader.ReadString();

            if (LocalTreeSerializationStatus.HasFsProtection(status))
                info.FsProtection = reader.ReadInt32();

            if (LocalTreeSerializationStatus.IsXlink(status))
            {
                // The xlink is cloned into a ClientXlink so the changeset id stored after it can
                // be set on the copy.
                ClientXlink xlink = ClientXlink.Clone(SerializedObjectManager.DeserializeXlink(reader));
                xlink.ChangesetId = reader.ReadInt64();

                info.Xlink = xlink;
            }

            info.RevInfo = serializator.DeserializeRevisionInfo(reader);

            // Only non-null revision infos are collected, so ResolveSeids never sees a null entry.
            if (info.RevInfo != null)
                revInfos.Add(info.RevInfo);

            if (LocalTreeSerializationStatus.HasChildren(status))
                info.ChildrenCount = reader.ReadInt32();

            return info;
        }

        static void ResolveSeids(
            List<RevisionInfo> revInfos, 
            SerializationHelper serializatorHelper,
            SEID[] seids)
        {
            foreach (RevisionInfo _revInfo in revInfos)
            {
                _revInfo.Owner = serializatorHelper.ResolveSEIDField(_revInfo.Owner, seids);
            }
        }

        /// <summary>
        /// Defaults stand for absent fields: FsProtection -1 when the status has no protection
        /// flag, ChildrenCount 0 for leaves.
        /// </summary>
        class DeserializationNodeInfo
        {
            internal string Name = string.Empty;
            internal int FsProtection = -1;
            internal ClientXlink Xlink = null;
            internal RevisionInfo RevInfo = null;
            internal int ChildrenCount = 0;
        }

        /// <summary>
        /// Version 2 is the layout without the root path string; version 3 adds it right after the
        /// version.
        /// </summary>
        const short PreviousVersionWithoutRootCmPath = 2;

        const short CurrentVersion = 3;
    }
}
