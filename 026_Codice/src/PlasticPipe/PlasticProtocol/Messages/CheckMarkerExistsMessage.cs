/*
 * Defines the request messages for marker operations in the Plastic protocol: checking existence,
 * creating (with or without an explicit UTC tick value), deleting, renaming, attaching to a
 * changeset, and fetching by id or by name. Each message writes a version byte through
 * MethodVersion, then the repository id, then its own payload. Its Deserialize reads the same
 * fields in the same order, so the two methods of a class must be changed together. Full
 * MarkerInfo payloads go through ObjectSerialization, while marker ids and names are written as
 * raw 64-bit integers and strings.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CheckMarkerExistsMessage : INetworkMessage
    {
        /// <summary>
        /// Starts at 1, unlike the other messages in this file, which start at 0. Deserialize reads
        /// it back through the version-one check helper rather than the version-zero one, so the
        /// default value and the reader must stay paired.
        /// </summary>
        public byte Version = 1;

        public RepId RepId;
        public MarkerInfo MarkerInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            // The version byte must come first because every Deserialize here reads it before any
            // other field; the fields after it carry no tags, only a fixed order.
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            Serialization.ObjectSerialization.SerializeSingleMarkerInfo(
                MarkerInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The value returned by the check helper replaces the default, so after a round trip
            // Version holds what the sender wrote.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerInfo = Serialization.ObjectSerialization.DeserializeSingleMarkerInfo(reader);
        }

    }

    /// <summary>
    /// Same layout as CheckMarkerExistsMessage (version, repository id, MarkerInfo) but at version
    /// 0, so the two messages' bytes differ only in the leading version value.
    /// </summary>
    public class CreateMarkerMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public MarkerInfo MarkerInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            Serialization.ObjectSerialization.SerializeSingleMarkerInfo(
                MarkerInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerInfo = Serialization.ObjectSerialization.DeserializeSingleMarkerInfo(reader);
        }

    }

    public class CreateMarkerWithUtcTimeTicksMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public MarkerInfo MarkerInfo;
        public ulong UtcTimeTicks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            Serialization.ObjectSerialization.SerializeSingleMarkerInfo(
                MarkerInfo, writer);

            // The ticks are written last as an unsigned 64-bit value and read last with
            // ReadUInt64; this trailing field is the only difference from CreateMarkerMessage's
            // layout.
            writer.WriteUInt64(UtcTimeTicks);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerInfo = Serialization.ObjectSerialization.DeserializeSingleMarkerInfo(reader);

            UtcTimeTicks = reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Identifies the marker only by its numeric id within the repository given by RepId, with no
    /// MarkerInfo payload.
    /// </summary>
    public class DeleteMarkerMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long MarkerId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(MarkerId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerId = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Renames by id: the new name is written after the marker id, and Deserialize reads an Int64
    /// and then a string in that same order.
    /// </summary>
    public class RenameMarkerMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long MarkerId;
        public string NewName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(MarkerId);
            writer.WriteString(NewName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerId = reader.ReadInt64();
            NewName = reader.ReadString();
        }
    }

    public class MarkChangesetMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long MarkerId;
        public long CsetId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The marker id is written before the changeset id. Both are plain Int64 values, so
            // swapping either the writes or the reads would silently exchange the two ids instead
            // of failing.
            writer.WriteInt64(MarkerId);
            writer.WriteInt64(CsetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerId = reader.ReadInt64();
            CsetId = reader.ReadInt64();
        }
    }

    public class GetMarkerInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long MarkerId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(MarkerId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerId = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Looks a marker up by name instead of by id; otherwise it uses the same framing as
    /// GetMarkerInfoMessage.
    /// </summary>
    public class GetMarkerInfoByNameMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string MarkerName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteString(MarkerName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            MarkerName = reader.ReadString();
        }
    }
}
