/*
 * The request carries nothing but its version byte, written and read through MethodVersion.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request for every trigger; it carries only its version.
    /// </summary>
    public class GetFullTriggerListMessage : INetworkMessage
    {
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
        }

        /// <summary>
        /// Reads back exactly the single version byte Serialize wrote.
        /// </summary>
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
        }
    }
}
