/*
 * Encodes a destination repository id, a SEID translation mode, a SEID translation table and a
 * 64-bit Timespan after a version byte that must be 0 when read.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ImportPackageMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(DstRepId, writer);

            // The translation mode travels as a single byte, so Deserialize recovers it with a
            // plain cast from that byte.
            writer.WriteByte((byte)TranslationMode);

            SerializedSecurityObjectManager.SerializeSEIDTranslationTable(TranslationTable, writer);

            writer.WriteInt64(Timespan);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            DstRepId = SerializedObjectManager.DeserializeRepId(reader);

            TranslationMode = (EnumReplicationSEIDTranslationMode)reader.ReadByte();

            TranslationTable = SerializedSecurityObjectManager.DeserializeSEIDTranslationTable(reader);

            // Timespan is the last field and is read as a raw Int64.
            Timespan = reader.ReadInt64();
        }

        public byte Version = 0;
        public RepId DstRepId;
        public EnumReplicationSEIDTranslationMode TranslationMode;
        public SEIDTranslationTable TranslationTable;
        public long Timespan;
    }
}
