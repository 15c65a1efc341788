/*
 * Defines the network messages that create cloud workspaces, list them, read or set their
 * configuration, and add or delete mounts, along with three internal static helpers that write and
 * read the shared record layouts. Each message writes a version byte first and then its fields in
 * a fixed order. Its Deserialize reads them back in exactly that order, so any layout change must
 * be made on both sides. Records are built through their constructors only after all their fields
 * have been read. A configuration is preceded by a presence flag, so it may be null; workspace and
 * mount records have no such flag.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request to create a cloud workspace: GUID id, name, working repository id and working
    /// changeset id. Unlike list entries, it carries no owner or autosave fields.
    /// </summary>
    public class CloudWorkspaceHandlerCreateMessage : INetworkMessage
    {
        public CloudWorkspaceCreateInfo Info;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeGUID(Info.Id, writer);
            writer.WriteString(Info.Name);
            SerializedObjectManager.SerializeRepId(Info.WorkingRepId, writer);
            writer.WriteInt64(Info.WorkingCsetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            Guid workspaceGuid = SerializedObjectManager.DeserializeGUID(reader);
            string workspaceName = reader.ReadString();
            RepId repId = SerializedObjectManager.DeserializeRepId(reader);
            long workingCsetId = reader.ReadInt64();

            // The constructor receives the fields in the order they were read, which is the order
            // Serialize wrote them.
            Info = new CloudWorkspaceCreateInfo(workspaceGuid, workspaceName, repId, workingCsetId);
        }
    }

    /// <summary>
    /// Response listing workspaces as a 32-bit count followed by that many entries in the
    /// SerializeCloudWorkspaceInfo layout.
    /// </summary>
    public class CloudWorkspaceHandlerGetListResponseMessage : INetworkMessage
    {
        public List<CloudWorkspaceInfo> List;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The count goes first so the reader knows how many entries follow; an empty list
            // writes a count of 0 and nothing else.
            writer.WriteInt32(List.Count);
            foreach (CloudWorkspaceInfo entry in List)
            {
                SerializeCloudWorkspaceInfo.Serialize(writer, entry);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            // A count of zero or less leaves List as an empty list rather than null, because the
            // loop body never runs.
            int listCount = reader.ReadInt32();
            List = new List<CloudWorkspaceInfo>();

            for (int i = 0; i < listCount; i++)
            {
                List.Add(SerializeCloudWorkspaceInfo.Deserialize(reader));
            }
        }
    }

    /// <summary>
    /// Response holding a single configuration, which may be null thanks to the presence flag
    /// written by SerializeCloudWorkspaceConfig.
    /// </summary>
    public class CloudWorkspaceHandlerGetConfigResponseMessage : INetworkMessage
    {
        public CloudWorkspaceConfig Config;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializeCloudWorkspaceConfig.Serialize(writer, Config);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            Config = SerializeCloudWorkspaceConfig.Deserialize(reader);
        }
    }

    /// <summary>
    /// Request to replace the configuration of the workspace identified by NwkId; the id precedes
    /// the configuration on the wire.
    /// </summary>
    public class CloudWorkspaceHandlerSetConfigMessage : INetworkMessage
    {
        public Guid NwkId;
        public CloudWorkspaceConfig Config;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeGUID(NwkId, writer);
            SerializeCloudWorkspaceConfig.Serialize(writer, Config);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            NwkId = SerializedObjectManager.DeserializeGUID(reader);
            Config = SerializeCloudWorkspaceConfig.Deserialize(reader);
        }
    }

    /// <summary>
    /// Request to add one mount record to the workspace identified by NwkId, id first and then the
    /// mount.
    /// </summary>
    public class CloudWorkspaceHandlerAddMountMessage : INetworkMessage
    {
        public Guid NwkId;
        public CloudWorkspaceMountInfo Mount;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeGUID(NwkId, writer);
            SerializeCloudWorkspaceMountInfo.Serialize(writer, Mount);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            NwkId = SerializedObjectManager.DeserializeGUID(reader);
            Mount = SerializeCloudWorkspaceMountInfo.Deserialize(reader);
        }
    }

    /// <summary>
    /// Identifies the mount to delete by two GUIDs, the workspace first and the mount second;
    /// swapping the order on only one side would swap their meaning.
    /// </summary>
    public class CloudWorkspaceHandlerDeleteMountMessage : INetworkMessage
    {
        public Guid NwkId;
        public Guid MountId;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeGUID(NwkId, writer);
            SerializedObjectManager.SerializeGUID(MountId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            NwkId = SerializedObjectManager.DeserializeGUID(reader);
            MountId = SerializedObjectManager.DeserializeGUID(reader);
        }
    }

    /// <summary>
    /// Shared layout of one workspace entry: GUID id, name, repository id, working and autosave
    /// changeset ids, owner SEID and autosave branch id.
    /// </summary>
    internal static class SerializeCloudWorkspaceInfo
    {
        internal static void Serialize(PlasticBinaryWriter writer, CloudWorkspaceInfo entry)
        {
            SerializedObjectManager.SerializeGUID(entry.Id, writer);
            writer.WriteString(entry.Name);
            SerializedObjectManager.SerializeRepId(entry.WorkingRepId, writer);
            writer.WriteInt64(entry.WorkingCsetId);
            writer.WriteInt64(entry.AutoSaveCsetId);
            // The owner sits between the autosave changeset id and the autosave branch id, and
            // Deserialize reads it at that same position.
            SerializedSecurityObjectManager.SerializeSEID(entry.Owner, writer);
            writer.WriteInt64(entry.AutoSaveBrId);
        }

        internal static CloudWorkspaceInfo Deserialize(PlasticBinaryReader reader)
        {
            Guid cloudWorkspaceId = SerializedObjectManager.DeserializeGUID(reader);
            string workspaceName = reader.ReadString();
            RepId workingRepId = SerializedObjectManager.DeserializeRepId(reader);
            long workingCsetId = reader.ReadInt64();
            long autoSaveCsetId = reader.ReadInt64();
            SEID owner = SerializedSecurityObjectManager.DeserializeSEID(reader);
            long autosaveBrId = reader.ReadInt64();

            return new CloudWorkspaceInfo(
                cloudWorkspaceId, workspaceName, workingRepId, workingCsetId, autoSaveCsetId, owner, autosaveBrId);
        }
    }

    /// <summary>
    /// Writes a boolean presence flag before the fields. A null configuration produces only false;
    /// otherwise true is followed by the id, the repository id and three 64-bit ids.
    /// </summary>
    internal static class SerializeCloudWorkspaceConfig
    {
        internal static void Serialize(PlasticBinaryWriter writer, CloudWorkspaceConfig config)
        {
            if (config == null)
            {
                writer.WriteBool(false);
                return;
            }

            writer.WriteBool(true);

            SerializedObjectManager.SerializeGUID(config.Id, writer);
            SerializedObjectManager.SerializeRepId(config.WorkingRepId, writer);
            writer.WriteInt64(config.WorkingCsetId);
            writer.WriteInt64(config.AutoSaveCsetId);
            writer.WriteInt64(config.AutoSaveBrId);
        }

        internal static CloudWorkspaceConfig Deserialize(PlasticBinaryReader reader)
        {
            // A false flag means Serialize received null and wrote nothing more, so no further
            // bytes belong to this value.
            if (!reader.ReadBoolean())
                return null;

            Guid cloudWorkspaceId = SerializedObjectManager.DeserializeGUID(reader);
            RepId workingRepId = SerializedObjectManager.DeserializeRepId(reader);
            long workingCsetId = reader.ReadInt64();
            long autoSaveCsetId = reader.ReadInt64();
            long autoSaveBrId = reader.ReadInt64();

            return new CloudWorkspaceConfig(
                cloudWorkspaceId, workingRepId, workingCsetId, autoSaveCsetId, autoSaveBrId);
        }
    }

    /// <summary>
    /// Layout of one mount: GUID, SEID of the user, path and machine info strings. No presence flag
    /// is written, so the mount passed in must not be null.
    /// </summary>
    internal static class SerializeCloudWorkspaceMountInfo
    {
        internal static void Serialize(PlasticBinaryWriter writer, CloudWorkspaceMountInfo mount)
        {
            SerializedObjectManager.SerializeGUID(mount.MountId, writer);
            SerializedSecurityObjectManager.SerializeSEID(mount.Who, writer);
            writer.WriteString(mount.Path);
            writer.WriteString(mount.MachineInfo);
        }

        internal static CloudWorkspaceMountInfo Deserialize(PlasticBinaryReader reader)
        {
            Guid mountId = SerializedObjectManager.DeserializeGUID(reader);
            SEID who = SerializedSecurityObjectManager.DeserializeSEID(reader);
            string path = reader.ReadString();
            string machineInfo = reader.ReadString();

            return new CloudWorkspaceMountInfo(mountId, who, path, machineInfo);
        }
    }
}
