/*
 * Reads and writes an unlock request: a version byte set to 1, the repository id, the lock server
 * name and the array of items to unlock.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UnlockItemsMessage : INetworkMessage
    {
        public byte Version = 1;
        public RepId RepId;
        public string LockServer;
        public LockRepItem[] LockItems;

        public void Serialize(PlasticBinaryWriter writer)
        {
            // The field order here is the wire format, and Deserialize must mirror it.
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(LockServer);
            ItemHandlerMessagesSerialization.Lock.SerializeLockRepItemArray(LockItems, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version is checked and stored before the other fields are read.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            LockServer = reader.ReadString();
            LockItems = ItemHandlerMessagesSerialization.Lock.DeserializeLockRepItemArray(reader);
        }
    }
}
