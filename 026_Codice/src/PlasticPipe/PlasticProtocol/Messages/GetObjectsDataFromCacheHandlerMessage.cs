/*
 * Request for object data from a repository. After the version byte it writes the repository info,
 * a list of revision ids, a list of data type codes and a list of segment numbers, and it reads
 * them back in the same order.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetObjectsDataFromCacheHandlerMessage : INetworkMessage
    {
        public RepositoryInfo RepInfo;
        public LongArray RevIds;
        public EnumDataType[] Types;
        public ULongArray Segments;
        public byte Version = 0;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeRepositoryInfo(
                RepInfo, writer);

            RevIds.Serialize(writer);

            // Types are written as a 32-bit count followed by one byte per entry, matching the
            // byte-per-entry read in Deserialize.
            writer.WriteInt32(Types.Length);

            for (int i = 0; i < Types.Length; i++)
            {
                writer.WriteByte((byte)Types[i]);
            }

            Segments.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization
                .DeserializeRepositoryInfo(reader);

            // Each array object is created with a null argument and then filled by its own
            // Deserialize, which reads the layout its Serialize wrote.
            RevIds = new LongArray(null);
            RevIds.Deserialize(reader);

            int typesCount = reader.ReadInt32();

            // A negative count is rejected as invalid data; a count of 0 yields an empty Types
            // array, not null.
            if (typesCount < 0)
                throw new System.IO.InvalidDataException(
                    "Invalid types count: " + typesCount);

            List<EnumDataType> types = new List<EnumDataType>();

            for (int i = 0; i < typesCount; i++)
            {
                types.Add((EnumDataType)reader.ReadByte());
            }

            Types = types.ToArray();

            Segments = new ULongArray(null);
            Segments.Deserialize(reader);
        }
    }
}
