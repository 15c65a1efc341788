/*
 * Reads and writes a lock request message: a version byte, a counted list of item GUID and path
 * pairs, then the workspace name. Deserialize must read the fields in exactly the order Serialize
 * writes them.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class LockMessage : INetworkMessage
    {
        public byte Version = 0;
        public LockItem[] Locks;
        public string WkName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The count comes before the pairs so the reader knows how many GUID and path pairs
            // follow.
            writer.WriteInt32(Locks.Length);

            for (int i = 0; i < Locks.Length; i++)
            {
                SerializedObjectManager.SerializeGUID(Locks[i].ItemGuid, writer); 
                writer.WriteString(Locks[i].CmPath);
            }
    
            // The workspace name is written after all items, so it is read only once the whole
            // item list has been consumed.
            writer.WriteString(WkName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();

            // A negative count means the stream is corrupt, so reading stops with
            // InvalidDataException.
            if (count < 0)
                throw new InvalidDataException("Invalid lock item count: " + count);

            List<LockItem> locks = new List<LockItem>();

            for (int i = 0; i < count; i++)
            {
                locks.Add(new LockItem(
                    SerializedObjectManager.DeserializeGUID(reader),
                    reader.ReadString()));
            }

            Locks = locks.ToArray();

            WkName = reader.ReadString();
        }
    }
}
