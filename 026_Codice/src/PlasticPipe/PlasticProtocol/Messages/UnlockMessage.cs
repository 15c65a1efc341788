/*
 * Carries a batch of items to unlock, each identified by its item GUID and path. The array is
 * written as an Int32 length followed by GUID and path pairs. Deserialize rebuilds it in the same
 * order through a list that is then converted back to an array.
 */
using System;

using System.Collections.Generic;

using PlasticPipe.PlasticProtocol.Messages;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class UnlockMessage : INetworkMessage
    {
        public byte Version = 0;

        public LockItem[] Locks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Locks must be non-null here; an empty array writes only a length of 0.
            writer.WriteInt32(Locks.Length);
            for (int i = 0; i < Locks.Length; i++)
            {
                SerializedObjectManager.SerializeGUID(Locks[i].ItemGuid, writer);
                writer.WriteString(Locks[i].CmPath);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();
            List<LockItem> locks = new List<LockItem>();
            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the GUID is read before the path,
                // matching the write order.
                locks.Add(new LockItem(SerializedObjectManager.DeserializeGUID(reader), reader.ReadString()));
            }
            Locks = locks.ToArray();
        }
    }
}
