/*
 * Network message carrying the source repository and branch, the destination repository and
 * credentials, two flags and SEID translation settings. Serialize writes eight values after the
 * version byte, each with its own helper, and Deserialize reads them back in the same order.
 * Adding or moving a field therefore changes the wire layout on both sides.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class StartPushMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId SrcRepId;
        public BranchInfo SrcBranchInfo;
        public RepositoryInfo DstRepInfo;
        public SerializedCredentials DstAuth;
        public bool FetchAcls;
        public bool CheckConflicts;
        public EnumReplicationSEIDTranslationMode TranslationMode;
        public SEIDTranslationTable TranslationTable;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(SrcRepId, writer);
            ObjectSerialization.SerializeSingleBranchInfo(SrcBranchInfo, writer);
            ObjectSerialization.SerializeRepositoryInfo(DstRepInfo, writer);
            // DstAuth serializes itself, so it must be non-null before sending.
            DstAuth.Serialize(writer);
            writer.WriteBool(FetchAcls);
            writer.WriteBool(CheckConflicts);
            // The translation mode travels as one byte, and Deserialize casts that byte back
            // without checking it against the enum's members.
            writer.WriteByte((byte)TranslationMode);
            SerializedSecurityObjectManager.SerializeSEIDTranslationTable(
                TranslationTable, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            SrcRepId = SerializedObjectManager.DeserializeRepId(reader);
            SrcBranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);
            DstRepInfo = ObjectSerialization.DeserializeRepositoryInfo(reader);
            // A fresh SerializedCredentials is built with a null argument and then reads its own
            // body.
            DstAuth = new SerializedCredentials(null);
            DstAuth.Deserialize(reader);
            // The flags are read in the order FetchAcls then CheckConflicts, matching the writes;
            // swapping the two reads would silently exchange the flags.
            FetchAcls = reader.ReadBoolean();
            CheckConflicts = reader.ReadBoolean();
            TranslationMode = (EnumReplicationSEIDTranslationMode)reader.ReadByte();
            TranslationTable = SerializedSecurityObjectManager.
                DeserializeSEIDTranslationTable(reader);
        }
    }
}
