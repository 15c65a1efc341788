/*
 * Writes a version byte, a repository id, an Int64 item id and a revision type, and reads them
 * back in the same order.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ChangeRevisionTypeMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long ItemId;
        public EnumRevisionType RevisionType;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(ItemId);
            // The enum goes over the wire as its Int32 value. The cast back on read does not check
            // that the number names a defined EnumRevisionType member.
            writer.WriteInt32((int)RevisionType);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            ItemId = reader.ReadInt64();
            RevisionType = (EnumRevisionType)reader.ReadInt32();
        }
    }
}
