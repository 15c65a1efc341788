/*
 * Request and response pair that maps GUIDs to long object ids, with a wire layout that depends on
 * the version byte. At version 0 each side carries exactly one item and no count; at version 1 an
 * Int32 count comes before the items. Both messages default to version 1 and pass the version they
 * read straight to their private helpers, so the body is parsed with the matching layout.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetObjectIdsFromGuidsMessage : INetworkMessage
    {
        /// <summary>
        /// Defaults to 1, the counted layout. Set it to 0 only when Guids holds exactly one entry.
        /// </summary>
        public byte Version = 1;

        public RepId RepId;
        public List<Guid> Guids;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            SerializeGuids(Guids, Version, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            Guids = DeserializeGuids(reader, Version);
        }

        static void SerializeGuids(List<Guid> guids, byte version,
            PlasticBinaryWriter writer)
        {
            // Version 0 has no count on the wire, so the list must hold one GUID, which CmAssert
            // checks before that GUID is written alone.
            if (version == 0)
            {
                CmAssert.AssertTrue(guids.Count == 1);

                SerializedObjectManager.SerializeGUID(guids[0], writer);
                return;
            }

            // Any version other than 0 uses the counted form. For example, three GUIDs at version
            // 1 write the Int32 3 followed by the three GUIDs.
            writer.WriteInt32(guids.Count);
            for (int i = 0; i < guids.Count; i++)
                SerializedObjectManager.SerializeGUID(guids[i], writer);
        }

        static List<Guid> DeserializeGuids(
            PlasticBinaryReader reader, byte version)
        {
            // Version 0 implies a single GUID; any other version reads the count from the stream.
            // A count of 0 yields an empty list.
            int count = version == 0 ?
                1 : reader.ReadInt32();

            List<Guid> result = new List<Guid>();

            for (int i = 0; i < count; i++)
                result.Add(SerializedObjectManager.DeserializeGUID(reader));

            return result;
        }
    }

    /// <summary>
    /// Response holding the ids as longs, with the same version-dependent layout: one Int64 at
    /// version 0, or an Int32 count followed by that many Int64 values.
    /// </summary>
    public class GetObjectIdsFromGuidsResponseMessage : INetworkMessage
    {
        public byte Version = 1;

        public List<long> Ids;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializeIds(Ids, Version, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);
            Ids = DeserializeIds(reader, Version);
        }

        static void SerializeIds(List<long> ids, byte version,
            PlasticBinaryWriter writer)
        {
            if (version == 0)
            {
                // Only a single id can be sent at version 0, because the reader assumes one value
                // with no count.
                CmAssert.AssertTrue(ids.Count == 1);

                writer.WriteInt64(ids[0]);
                return;
            }

            writer.WriteInt32(ids.Count);
            for (int i = 0; i < ids.Count; i++)
                writer.WriteInt64(ids[i]);
        }

        static List<long> DeserializeIds(
            PlasticBinaryReader reader, byte version)
        {
            // For example, version 1 with a count of 2 reads two Int64 values, while version 0
            // reads exactly one.
            int count = version == 0 ?
                1 : reader.ReadInt32();

            List<long> result = new List<long>();

            for (int i = 0; i < count; i++)
                result.Add(reader.ReadInt64());

            return result;
        }
    }
}
