/*
 * Network message carrying a RepId and the new name for that repository, written as the version
 * byte, then the RepId, then the name string.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RenameRepositoryMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string NewName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(NewName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Reading follows the write order exactly; swapping the RepId and name reads would
            // misparse the stream.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            NewName = reader.ReadString();
        }
    }
}
