/*
 * Network response wrapping a PushedFileList that serializes itself. This message adds only the
 * version byte, which defaults to 1 and is read with the version-one helper.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class PushedFileListResponseMessage : INetworkMessage
    {
        public byte Version = 1;

        public Codice.CM.Common.Serialization.Replication.PushedFileList PushedFileList;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PushedFileList.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            // Deserialize builds a new instance with a null constructor argument and lets it fill
            // itself from the reader, replacing any previous list.
            PushedFileList = new Codice.CM.Common.Serialization.Replication.PushedFileList(null);
            PushedFileList.Deserialize(reader);
        }
    }
}
