/*
 * Carries an array of branch info records as a network message, writing a version byte and then
 * the array, and reading both back in that same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class BranchInfoArrayResponseMessage : INetworkMessage
    {
        public BranchInfo[] BranchInfoArray;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            ObjectSerialization.SerializeBranchInfoArray(BranchInfoArray, writer, false);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version byte must be read first because Serialize writes it before the array.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            BranchInfoArray = ObjectSerialization.DeserializeBranchInfoArray(reader);
        }
    }
}
