/*
 * Defines the wire messages for branch operations: creating, checking, deleting, renaming and
 * looking up branches, listing them, reading history, finding the main branch, moving a branch
 * head, testing emptiness, and returning one BranchInfo. Each class writes a version byte and then
 * its fields in Serialize, and Deserialize must read the same fields in the same order. Most carry
 * a repository id first, then a branch id, name, GUID or id list; messages holding a whole
 * BranchInfo hand it to ObjectSerialization instead. CheckBranchExistsMessage,
 * GetBranchInfosMessage and GetBranchHistoryMessage write version 1 and read through
 * DeserializeCheckVersionOne; the rest use 0.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Sends a whole BranchInfo with no separate repository id; which of its fields reach the wire
    /// is decided by ObjectSerialization.SerializeSingleBranchInfo.
    /// </summary>
    public class CreateBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public BranchInfo BranchInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleBranchInfo(BranchInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            BranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);
        }
    }

    /// <summary>
    /// Same layout as CreateBranchMessage with an unsigned tick count appended after the branch
    /// info, so a reader of this message must consume that extra field.
    /// </summary>
    public class CreateBranchWithUtcTimeTicksMessage : INetworkMessage
    {
        public byte Version = 0;
        public BranchInfo BranchInfo;
        /// <summary>
        /// Written with WriteUInt64 and read with ReadUInt64, so the value cannot be negative.
        /// </summary>
        public ulong UtcTimeTicks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleBranchInfo(BranchInfo, writer);
            writer.WriteUInt64(UtcTimeTicks);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            BranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);
            UtcTimeTicks = reader.ReadUInt64();
        }
    }

    public class CheckBranchExistsMessage : INetworkMessage
    {
        /// <summary>
        /// Version 1 pairs with DeserializeCheckVersionOne below; changing one without the other
        /// breaks the round trip.
        /// </summary>
        public byte Version = 1;

        public BranchInfo BranchInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleBranchInfo(BranchInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            BranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);
        }
    }

    public class DeleteBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Adds the new name as a string after the same repository id and branch id pair that
    /// DeleteBranchMessage uses.
    /// </summary>
    public class RenameBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;
        public string NewName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
            writer.WriteString(NewName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
            NewName = reader.ReadString();
        }
    }

    /// <summary>
    /// Both the repository id and the GUID are encoded by SerializedObjectManager, so this layout
    /// depends on that helper's formats.
    /// </summary>
    public class GetBranchInfoByGuidMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public Guid GUID;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            SerializedObjectManager.SerializeGUID(GUID, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            GUID = SerializedObjectManager.DeserializeGUID(reader);
        }
    }

    /// <summary>
    /// Shares the byte layout of repository id then Int64 branch id with DeleteBranchMessage,
    /// IsBranchEmptyMessage and GetBranchHistoryMessage, so only the message type and version byte
    /// tell them apart.
    /// </summary>
    public class GetBranchInfoByIdMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
        }
    }

    public class GetBranchInfosMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepId RepId;
        public List<long> BranchIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // Null and empty lists are both written as count 0, and Deserialize always builds a
            // new List, so a null BranchIds comes back as an empty list after a round trip.
            if (BranchIds == null || BranchIds.Count == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            // For ids 5 and 9 the stream after the repository id holds the Int32 2, then the Int64
            // values 5 and 9.
            writer.WriteInt32(BranchIds.Count);
            for (int i = 0; i < BranchIds.Count; i++)
            {
                writer.WriteInt64(BranchIds[i]);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int branchIdsLength = reader.ReadInt32();
            BranchIds = new List<long>();
            for (int i = 0; i < branchIdsLength; i++)
            {
                BranchIds.Add(reader.ReadInt64());
            }
        }
    }

    /// <summary>
    /// The branch name is a string written after the repository id.
    /// </summary>
    public class GetBranchInfoByNameMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string BranchName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(BranchName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchName = reader.ReadString();
        }
    }

    /// <summary>
    /// Carries only the repository id, as GetMainBranchMessage does; the two differ only by message
    /// type.
    /// </summary>
    public class GetBranchListMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }
    }

    public class GetBranchHistoryMessage : INetworkMessage
    {
        /// <summary>
        /// Version 1 like CheckBranchExistsMessage, though its payload is only a repository id and
        /// a branch id.
        /// </summary>
        public byte Version = 1;

        public RepId RepId;
        public long BranchId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
        }
    }

    public class GetMainBranchMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }
    }

    /// <summary>
    /// Branch id is written before changeset id and must be read in that order; both are Int64, so
    /// a swap would go unnoticed.
    /// </summary>
    public class UpdateBranchHeadMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;
        public long ChangesetId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
            writer.WriteInt64(ChangesetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
            ChangesetId = reader.ReadInt64();
        }
    }

    public class IsBranchEmptyMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long BranchId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Uses the same ObjectSerialization calls as CreateBranchMessage, so the request and this
    /// reply share one BranchInfo encoding.
    /// </summary>
    public class BranchInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public BranchInfo BranchInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleBranchInfo(BranchInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            BranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);
        }
    }
}
