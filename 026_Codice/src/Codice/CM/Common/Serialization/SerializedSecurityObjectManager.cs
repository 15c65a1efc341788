/*
 * Static readers and writers for security data: credentials, SEIDs, SEID arrays and SEID
 * translation tables. Each write method has a read counterpart that consumes the same fields in
 * the same order. Presence flags and count prefixes let the reader tell null or empty apart from a
 * value. A null SEID is encoded as a group with empty data and an empty password, and the reader
 * turns that back into null.
 */
using System.Collections.Generic;

namespace Codice.CM.Common.Serialization
{
    public class SerializedSecurityObjectManager
    {
        public static void SerializeCredentials(Credentials authentication,
            PlasticBinaryWriter writer)
        {
            if (authentication == null)
            {
                // A lone false flag stands for null credentials; true is followed by the user SEID
                // and the mode byte.
                writer.WriteBool(false);
                return;
            }

            writer.WriteBool(true);
            SerializeSEID(authentication.User, writer);
            writer.WriteByte((byte)authentication.Mode);
        }

        public static Credentials DeserializeCredentials(PlasticBinaryReader reader)
        {
            if (!reader.ReadBoolean())
                return null;

            SEID user = DeserializeSEID(reader);
            SEIDWorkingMode mode = (SEIDWorkingMode)reader.ReadByte();

            return new Credentials(user, mode);
        }

        public static void SerializeSEID(SEID seid, PlasticBinaryWriter writer)
        {
            if (seid == null)
            {
                // A null SEID is written as a group SEID with empty data and password, the
                // combination that DeserializeSEID maps back to null.
                seid = new SEID(string.Empty, true, string.Empty);
            }

            // Null data or password is written as an empty string, so it reads back as empty, not
            // null.
            writer.WriteString(seid.Data == null 
                ? string.Empty 
                : seid.Data);
            writer.WriteBool(seid.IsGroup);
            writer.WriteString(seid.Password == null 
                ? string.Empty 
                : seid.Password);
        }

        public static SEID DeserializeSEID(PlasticBinaryReader reader)
        {
            string data = reader.ReadString();
            bool isGroup = reader.ReadBoolean();
            string pwdOrSuperInfo = reader.ReadString();

            // A real SEID that is a group with empty data and an empty password also reads back as
            // null, because it matches the encoding used for null.
            if (isGroup && data == string.Empty && pwdOrSuperInfo == string.Empty)
            {
                return null;
            }

            return new SEID(data, isGroup, pwdOrSuperInfo);
        }

        public static void SerializeSEIDTranslationTable(
            SEIDTranslationTable table, PlasticBinaryWriter writer)
        {
            // A null table or null entries writes count 0, which reads back as a table with an
            // empty Entries array, not null.
            if (table == null || table.Entries == null)
            {
                writer.WriteInt32(0);
                return;
            }
            writer.WriteInt32(table.Entries.Length);
            for (int i = 0; i < table.Entries.Length; i++)
            {
                SerializeSEIDTranslationEntry(table.Entries[i], writer);
            }
        }

        public static SEIDTranslationTable DeserializeSEIDTranslationTable(
            PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();

            SEIDTranslationTable table = new SEIDTranslationTable();
            List<SEIDTranslationEntry> entries = new List<SEIDTranslationEntry>();

            for (int i = 0; i < length; i++)
            {
                entries.Add(DeserializeSEIDTranslationEntry(reader));
            }

            // Entries is always set, even for a count of 0.
            table.Entries = entries.ToArray();

            return table;
        }

        public static void SerializeSEIDTranslationEntry(
            SEIDTranslationEntry entry, PlasticBinaryWriter writer)
        {
            writer.WriteString(entry.OldName);
            writer.WriteString(entry.NewName);
        }

        public static SEIDTranslationEntry DeserializeSEIDTranslationEntry(
            PlasticBinaryReader reader)
        {
            SEIDTranslationEntry entry = new SEIDTranslationEntry();

            entry.OldName = reader.ReadString();
            entry.NewName = reader.ReadString();

            return entry;
        }

        public static void SerializeSEIDArray(
            SEID[] seids, PlasticBinaryWriter writer)
        {
            // Unlike the translation table writer, this does not check the array for null, so
            // seids must not be null; null elements go through SerializeSEID's null encoding.
            writer.WriteInt32(seids.Length);
            for (int i = 0; i < seids.Length; i++)
            {
                SerializeSEID(seids[i], writer);
            }
        }

        /// <summary>
        /// Reads the same layout as SerializationHelper.DeserializeSEIDArray: an Int32 count, then
        /// that many SEIDs.
        /// </summary>
        public static SEID[] DeserializeSEIDArray(PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();

            List<SEID> seids = new List<SEID>();

            for (int i = 0; i < length; i++)
            {
                seids.Add(DeserializeSEID(reader));
            }

            return seids.ToArray();
        }
    }
}
