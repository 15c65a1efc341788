/*
 * Network message carrying a repository name together with a GUID. The version byte, the name and
 * then the GUID are written, and Deserialize reads them in that order.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CreateRepositoryWithGuidMessage : INetworkMessage
    {
        public byte Version = 0;

        public string RepName;
        public Guid RepGuid;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteString(RepName);
            // The GUID goes through SerializedObjectManager rather than the raw writer, so the
            // reader must use its paired DeserializeGUID.
            SerializedObjectManager.SerializeGUID(RepGuid, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepName = reader.ReadString();
            RepGuid = SerializedObjectManager.DeserializeGUID(reader);
        }
    }
}
