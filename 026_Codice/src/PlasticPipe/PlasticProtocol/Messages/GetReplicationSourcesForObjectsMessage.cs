/*
 * Encodes a repository id and a list of object ids as an Int32 count followed by that many Int64
 * values. A null list is written as count 0 and therefore reads back as an empty List<long>.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetReplicationSourcesForObjectsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            if (ObjIds == null)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(ObjIds.Count);
            // Each element is cast with (long), which unboxes an object, so the list must hold
            // boxed long values; a boxed int would throw InvalidCastException.
            for (int i = 0; i < ObjIds.Count; ++i)
                writer.WriteInt64((long)ObjIds[i]);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int count = reader.ReadInt32();
            // A negative count is treated as corrupt input and stops decoding with
            // InvalidDataException.
            if (count < 0)
                throw new InvalidDataException(
                    string.Format("Invalid object id count {0}.", count));

            if (count == 0)
            {
                ObjIds = new List<long>();
                return;
            }

            List<long> objIds = new List<long>();
            for (int i = 0; i < count; ++i)
                objIds.Add(reader.ReadInt64());

            ObjIds = objIds;
        }

        public byte Version = 0;
        public RepId RepId;
        public IList ObjIds;
    }
}
