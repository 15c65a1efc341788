/*
 * Network message carrying one transaction GUID, TrId, after the version byte. Serialize and
 * Deserialize use SerializedObjectManager's paired GUID helpers.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RepCommitTransactionMessage : INetworkMessage
    {
        public byte Version = 0;

        public Guid TrId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(TrId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            TrId = SerializedObjectManager.DeserializeGUID(reader);
        }
    }
}
