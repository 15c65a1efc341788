/*
 * Converts EventModel to and from a binary record. Deserialize must read fields in exactly the
 * order Serialize writes them. The record's own Version decides whether a trailing Application
 * field follows.
 */
using System;
using System.IO;

namespace CodiceApp.EventTracking
{
    public static class EventModelSerialization
    {
        public static class Versions
        {
            public const int VERSION_1 = 1;
            public const int VERSION_2 = 2;
        }

        public static void Serialize(EventModel model, BinaryWriter writer)
        {
            writer.Write(model.Version);
            writer.Write(model.Guid.ToByteArray());
            writer.Write(model.Type);
            writer.Write(model.Name);
            // Null text is written as an empty string, so after a round trip ExtraInfo and
            // BuildNumber come back as empty strings, not null.
            writer.Write(model.ExtraInfo == null ? string.Empty : model.ExtraInfo);
            writer.Write(model.IsAchievement);
            // Only Ticks are stored, so the DateTime read back has an unspecified Kind.
            writer.Write(model.Timestamp.Ticks);
            writer.Write(model.BuildNumber == null ? string.Empty : model.BuildNumber);

            if (model.Version == Versions.VERSION_2)
                writer.Write(model.Application);
        }

        public static EventModel Deserialize(BinaryReader reader)
        {
            EventModel result = new EventModel
            {
                Version = reader.ReadInt16(),
                Guid = new Guid(reader.ReadBytes(16)),
                Type = reader.ReadInt16(),
                Name = reader.ReadInt16(),
                ExtraInfo = reader.ReadString(),
                IsAchievement = reader.ReadBoolean(),
                Timestamp = new DateTime(reader.ReadInt64()),
                BuildNumber = reader.ReadString()
            };

            // A version-1 record has no Application field, so it gets -1.
            result.Application = result.Version == Versions.VERSION_2 ?
                reader.ReadInt16() : (short)-1;

            return result;
        }
    }
}
