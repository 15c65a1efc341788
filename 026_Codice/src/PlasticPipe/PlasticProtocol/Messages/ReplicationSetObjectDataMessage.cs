/*
 * Encodes a GUID, a repository id, a DataPacket's bytes prefixed by their Int32 size, and a
 * CheckDataExists flag, all after a version byte. New messages default to version 1, and
 * Deserialize accepts 0 or 1.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplicationSetObjectDataMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(Guid, writer);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The length prefix and the written byte count both come from GetSize.
            writer.WriteInt32((int)Data.GetSize());
            writer.WriteBytes(Data.GetBuffer(), 0, (int)Data.GetSize());

            writer.WriteBool(CheckDataExists);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            Guid = SerializedObjectManager.DeserializeGUID(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Data = new DataPacket();
            Data.InitFromReader(reader);

            if (Version == 1)
            {
                CheckDataExists = reader.ReadBoolean();
                return;
            }

            // Version 0 data has no flag, so it defaults to true and is switched off only when the
            // call context has an organization and its machine name begins with "Server:".
            CheckDataExists = true;
            if (!CmCallContext.Current.IsInitializedWithOrganization())
                return;

            if (CmCallContext.Current.GetMachineName().StartsWith("Server:"))
                CheckDataExists = false;
        }

        public byte Version = 1;
        public Guid Guid;
        public RepId RepId;
        public DataPacket Data;
        public bool CheckDataExists;
    }
}
