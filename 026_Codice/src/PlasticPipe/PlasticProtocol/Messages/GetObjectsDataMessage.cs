/*
 * Batch form of an object data request: a repository id, a list of revision ids, an array of data
 * types and a list of segments. The id and segment lists use their own Serialize and Deserialize,
 * while the types are written here as a 32-bit count followed by one 16-bit value each.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetObjectsDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public LongArray RevIds;
        public EnumDataType[] Types; 
        public ULongArray Segments; 

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            RevIds.Serialize(writer);

            // Types must be non-null; an empty array writes only a zero count.
            writer.WriteInt32(Types.Length);
            for (int i = 0; i < Types.Length; i++)
            {
                writer.WriteInt16((short)Types[i]);
            }
            Segments.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            RevIds = new LongArray(null);
            RevIds.Deserialize(reader);

            int length = reader.ReadInt32();
            // A negative count is rejected before the loop runs; a count of zero yields an empty,
            // non-null array.
            if (length < 0)
                throw new InvalidDataException("Invalid data type count: " + length);

            List<EnumDataType> types = new List<EnumDataType>();
            for (int i = 0; i < length; i++)
            {
                types.Add((EnumDataType)reader.ReadInt16());
            }
            // The list is turned into an array so Types has the same shape on both sides of the
            // wire.
            Types = types.ToArray();

            Segments = new ULongArray(null);
            Segments.Deserialize(reader);
        }
    }
}
