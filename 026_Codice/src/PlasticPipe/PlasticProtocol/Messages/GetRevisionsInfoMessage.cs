/*
 * Requests information about several revisions of one repository. The wire form is a version byte,
 * the repository id, a 32-bit count and then each revision id as a 64-bit value; this message is
 * at version one and Deserialize accepts only that version.
 */
using System.Collections.Generic;
using System.IO;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetRevisionsInfoMessage : INetworkMessage
    {
        public byte Version = 1;

        public RepId RepId;
        public List<long> RevisionIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // RevisionIds must be non-null; an empty list writes only a zero count.
            writer.WriteInt32(RevisionIds.Count);

            foreach (long revId in RevisionIds)
            {
                writer.WriteInt64(revId);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int count = reader.ReadInt32();
            // A negative count is rejected; a count of zero gives an empty, non-null list.
            if (count < 0)
                throw new InvalidDataException("Invalid revision count: " + count);

            RevisionIds = new List<long>();

            for (int i = 0; i < count; i++)
            {
                RevisionIds.Add(reader.ReadInt64());
            }
        }
    }
}
