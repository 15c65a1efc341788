/*
 * Holds the parameters of an archive-data message and moves them to and from the binary stream.
 * The parameters are a repository id, a list of revision segments, a volume GUID, a comment and a
 * base file name. Serialize writes a version byte and then each field in a fixed order.
 * Deserialize has to read them back in exactly that order, so the two methods must change
 * together. Segments travel as a count followed by one fixed-size record per segment, handled by
 * the two static helpers.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ArchiveDataMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public ArchiveSegment[] Segments;
        public System.Guid Volume;
        public string Comment;
        public string BaseFileName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The count comes before the records so the reader knows how many to read. For two
            // segments the stream holds the Int32 2 followed by two RevId/Segment/bLast records.
            // Segments must be set, because its Length is read directly.
            writer.WriteInt32(Segments.Length);
            for (int i = 0; i < Segments.Length; i++)
                SerializeArchiveSegment(Segments[i], writer);

            SerializedObjectManager.SerializeGUID(Volume, writer);

            // A null Comment is sent as an empty string, so after a round trip Comment comes back
            // empty, not null.
            if (Comment == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(Comment);

            writer.WriteString(BaseFileName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int nSegments = reader.ReadInt32();
            // A negative count is rejected before any segment is read. A count of zero gives an
            // empty array, not null.
            if (nSegments < 0)
                throw new InvalidDataException("Invalid number of segments: " + nSegments);

            List<ArchiveSegment> segments = new List<ArchiveSegment>();
            for (int i = 0; i < nSegments; i++)
                segments.Add(DeserializeArchiveSegment(reader));
            Segments = segments.ToArray();

            Volume = SerializedObjectManager.DeserializeGUID(reader);

            Comment = reader.ReadString();
            BaseFileName = reader.ReadString();
        }

        /// <summary>
        /// Each segment is written as an Int64 RevId, a UInt64 Segment and a bool, and
        /// DeserializeArchiveSegment reads them in the same order.
        /// </summary>
        static void SerializeArchiveSegment(ArchiveSegment segment, PlasticBinaryWriter writer)
        {
            writer.WriteInt64(segment.RevId);
            writer.WriteUInt64(segment.Segment);
            writer.WriteBool(segment.bLast);
        }

        static ArchiveSegment DeserializeArchiveSegment(PlasticBinaryReader reader)
        {
            return new ArchiveSegment()
            {
                RevId = reader.ReadInt64(),
                Segment = reader.ReadUInt64(),
                bLast = reader.ReadBoolean()
            };
        }
    }
}
