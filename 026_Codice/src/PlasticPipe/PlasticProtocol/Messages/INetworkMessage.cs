using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A request or reply that travels on the wire: Deserialize reads back what Serialize wrote.
    /// </summary>
    public interface INetworkMessage
    {
        void Serialize(PlasticBinaryWriter writer);
        void Deserialize(PlasticBinaryReader reader);
    }
}
