/*
 * Carries a purge report request: the purge's Guid and its option flags, written after the version
 * byte and read back in the same order.
 */
using System;

using Codice.CM.Common.Purge;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetPurgeReportMessage : INetworkMessage 
    {
        public Guid PurgeId;
        public PurgeReportOptions Options;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(PurgeId, writer);
            // Options travels as an Int32 and is cast back to PurgeReportOptions on read.
            writer.WriteInt32((int)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            PurgeId = SerializedObjectManager.DeserializeGUID(reader);
            Options = (PurgeReportOptions)reader.ReadInt32();
        }

        public byte Version = 0;
    }
}
