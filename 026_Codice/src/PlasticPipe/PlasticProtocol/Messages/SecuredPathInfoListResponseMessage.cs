/*
 * Sends a version byte and then a list of secured paths.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Secured paths; a null list travels as an empty one.
    /// </summary>
    public class SecuredPathInfoListResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public IList<SecuredPathInfo> SecPathInfoList;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // A null list is written as an empty one, so the receiver cannot tell a null list from
            // an empty list.
            SecurityHandlerMessagesSerialization.SerializeSecuredPathInfoList(
                SecPathInfoList ?? new List<SecuredPathInfo>(), writer);
        }

        /// <summary>
        /// Reads the version byte and then the list, in the same order Serialize writes them.
        /// </summary>
        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            SecPathInfoList =
                SecurityHandlerMessagesSerialization.DeserializeSecuredPathInfoList(reader);
        }
    }
}
