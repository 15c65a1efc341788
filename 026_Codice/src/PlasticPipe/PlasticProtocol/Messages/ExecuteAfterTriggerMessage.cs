/*
 * Sends a version byte followed by the GUID of the transaction whose after-triggers should run.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request to run the after-triggers of the transaction with the given GUID.
    /// </summary>
    public class ExecuteAfterTriggerMessage : INetworkMessage
    {
        public byte Version = 0;
        public Guid GUID;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeGUID(GUID, writer);
        }

        /// <summary>
        /// Fields are read back in the order Serialize writes them; changing one side without the
        /// other misaligns the stream.
        /// </summary>
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            GUID = SerializedObjectManager.DeserializeGUID(reader);
        }
    }
}
