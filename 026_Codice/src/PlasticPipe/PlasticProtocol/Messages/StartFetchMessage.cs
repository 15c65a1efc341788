/*
 * Encodes a fetch request after a version byte: source RepositoryInfo and BranchInfo, destination
 * RepId, source credentials, fetch options, a SEID translation mode byte and a translation table.
 * New messages default to version 1, and Deserialize accepts 0 or 1. The version decides how
 * Options is encoded, so it is passed to both option helpers.
 */
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class StartFetchMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeRepositoryInfo(SrcRepInfo, writer);

            ObjectSerialization.SerializeSingleBranchInfo(SrcBranchInfo, writer);

            SerializedObjectManager.SerializeRepId(DstRepId, writer);

            SrcAuth.Serialize(writer);

            SerializeOptions(Options, Version, writer);

            writer.WriteByte((byte)TranslationMode);

            SerializedSecurityObjectManager.SerializeSEIDTranslationTable(TranslationTable, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            SrcRepInfo = ObjectSerialization.DeserializeRepositoryInfo(reader);

            SrcBranchInfo = ObjectSerialization.DeserializeSingleBranchInfo(reader);

            DstRepId = SerializedObjectManager.DeserializeRepId(reader);

            // The credentials wrapper is recreated and fills itself from the stream before the
            // options are read.
            SrcAuth = new SerializedCredentials(null);
            SrcAuth.Deserialize(reader);

            Options = DeserializeOptions(reader, Version);

            TranslationMode = (EnumReplicationSEIDTranslationMode)reader.ReadByte();

            TranslationTable = SerializedSecurityObjectManager.DeserializeSEIDTranslationTable(reader);
        }

        private static void SerializeOptions(FetchOptions options, byte version, PlasticBinaryWriter writer)
        {
            // Version 1 stores the whole FetchOptions value as one byte; version 0 stores only
            // whether FetchAcls is set, as a bool, so any other flag is dropped.
            if (version == 1)
                writer.WriteByte((byte)options);
            else
                writer.WriteBool((options & FetchOptions.FetchAcls) == FetchOptions.FetchAcls);
        }

        private static FetchOptions DeserializeOptions(PlasticBinaryReader reader, byte version)
        {
            if (version == 1)
                return (FetchOptions)reader.ReadByte();

            // Version 0 can only yield FetchAcls or None: a value that had FetchAcls plus other
            // flags reads back as FetchAcls alone.
            return reader.ReadBoolean() ? FetchOptions.FetchAcls : FetchOptions.None;
        }

        public byte Version = 1;
        public RepositoryInfo SrcRepInfo;
        public BranchInfo SrcBranchInfo;
        public RepId DstRepId;
        public SerializedCredentials SrcAuth;
        public FetchOptions Options;
        public EnumReplicationSEIDTranslationMode TranslationMode;
        public SEIDTranslationTable TranslationTable;
    }
}
