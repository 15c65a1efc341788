/*
 * Sends one object descriptor after a one-byte version header, and reads both back in the same
 * order.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class CalculateAclMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);
        }

        /// <summary>
        /// The header is read before the descriptor because Serialize wrote them in that order. The
        /// stream carries no field tags, so position alone identifies each value.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                DeserializeObjectInfo(reader);
        }

        public byte Version = 0;
    }
}
