/*
 * Sends a version byte and then one secured path, written through SerializeObjectInfo.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A secured path, or null.
    /// </summary>
    public class SecuredPathInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SecuredPathInfo SecuredPathInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SecurityHandlerMessagesSerialization.SerializeObjectInfo(SecuredPathInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            // DeserializeObjectInfo returns a general object, and the cast throws
            // InvalidCastException if the stream holds some other object type.
            SecuredPathInfo = (SecuredPathInfo)
                SecurityHandlerMessagesSerialization.DeserializeObjectInfo(reader);
        }
    }
}
