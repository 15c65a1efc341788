/*
 * Sends a version byte and then an array of security identifiers.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Security identifiers; a null array travels as an empty one.
    /// </summary>
    public class SEIDArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SEID[] SEIDArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // A null array is written as an empty one, so after a round trip a null array and an
            // empty array look the same.
            SerializedSecurityObjectManager.SerializeSEIDArray(SEIDArray ?? new SEID[0], writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            SEIDArray = SerializedSecurityObjectManager.DeserializeSEIDArray(reader);
        }
    }
}
