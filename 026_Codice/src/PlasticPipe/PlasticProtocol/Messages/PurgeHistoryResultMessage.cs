/*
 * Converts a purge history page to and from the wire format. SerializeHistoryResult writes a null
 * flag, the paging numbers, and then the entry count, using -1 for a null History and 0 for an
 * empty one. Only when entries exist does it write a table of distinct owner SEIDs, followed by
 * the entries, each naming its owner by table index. DeserializeHistoryResult mirrors each of
 * these branches, so both methods must keep the same order of sentinels and sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Purge;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class PurgeHistoryResultMessage : INetworkMessage 
    {
        public PurgeHistoryResult HistoryResult;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializeHistoryResult(HistoryResult, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            HistoryResult = DeserializeHistoryResult(reader);
        }

        static void SerializeHistoryResult(PurgeHistoryResult historyResult, PlasticBinaryWriter writer)
        {
            // True means null, the reverse of a presence flag; the reader returns null when it
            // reads true.
            writer.WriteBool(historyResult == null);

            if (historyResult == null)
                return;

            writer.WriteInt32(historyResult.Start);
            writer.WriteInt32(historyResult.Limit);
            writer.WriteInt32(historyResult.Total);

            if (historyResult.History == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(historyResult.History.Count);

            // An empty History writes no SEID table, and the reader returns before trying to read
            // one, so the two checks must stay paired.
            if (historyResult.History.Count == 0)
                return;

            // The index must be built and written before any entry, because each entry writes its
            // owner as a position in this table.
            Dictionary<SEID, int> seidsIndex = CalculateSeidIndex(historyResult.History);
            SerializeSeidsIndex(seidsIndex, writer);

            foreach (PurgeHistoryEntry entry in historyResult.History)
                SerializePurgeHistoryEntry(entry, seidsIndex, writer);
        }

        static PurgeHistoryResult DeserializeHistoryResult(PlasticBinaryReader reader)
        {
            if (reader.ReadBoolean())
                return null;

            PurgeHistoryResult historyResult = new PurgeHistoryResult();

            historyResult.Start = reader.ReadInt32();
            historyResult.Limit = reader.ReadInt32();
            historyResult.Total = reader.ReadInt32();

            int count = reader.ReadInt32();

            // -1 leaves History unset, which keeps a null list distinct from the empty list
            // created below for a count of zero.
            if (count == -1)
                return historyResult;

            historyResult.History = new List<PurgeHistoryEntry>();

            if (count == 0)
                return historyResult;

            SEID[] seidsIndex = DeserializeSeidsIndex(reader);

            for (int i = 0; i < count; i ++)
                historyResult.History.Add(DeserializePurgeHistoryEntry(seidsIndex, reader));

            return historyResult;
        }

        static void SerializePurgeHistoryEntry(
            PurgeHistoryEntry entry,
            Dictionary<SEID, int> seidIndex,
            PlasticBinaryWriter writer)
        {
            SerializedObjectManager.SerializeGUID(entry.Id, writer);
            writer.WriteString(entry.RepositoryName);
            writer.WriteByte((byte)entry.Status);
            // A null Owner is written as -1. Any other owner is always a key in seidIndex, because
            // the index was built from these same entries.
            writer.WriteInt32(entry.Owner == null ? -1 : seidIndex[entry.Owner]);

            // Only ticks are written, and the reader tags all three timestamps as Utc whatever
            // Kind they had here.
            writer.WriteInt64(entry.CalculationUtcTimeStamp.Ticks);
            writer.WriteInt64(entry.StartUtcTimeStamp.Ticks);
            writer.WriteInt64(entry.EndUtcTimeStamp.Ticks);

            // -1 marks a null FileTypes list so the reader can tell it from an empty one.
            if (entry.FileTypes == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(entry.FileTypes.Count);

            foreach (PurgeHistoryEntry.FileType fileType in entry.FileTypes)
            {
                writer.WriteString(fileType.Extension);
                writer.WriteInt64(fileType.StorageSizeInBytes);
                writer.WriteInt32(fileType.NumRevisions);
            }
        }

        static PurgeHistoryEntry DeserializePurgeHistoryEntry(
            SEID[] seidsIndex, PlasticBinaryReader reader)
        {
            PurgeHistoryEntry entry = new PurgeHistoryEntry();

            entry.Id = SerializedObjectManager.DeserializeGUID(reader);
            entry.RepositoryName = reader.ReadString();
            entry.Status = (PurgeStatus)reader.ReadByte();

            int seidIndex = reader.ReadInt32();
            // The index is the SEID's position in the array read by DeserializeSeidsIndex.
            entry.Owner = seidIndex == -1 ? null : seidsIndex[seidIndex];

            entry.CalculationUtcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            entry.StartUtcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            entry.EndUtcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);

            int count = reader.ReadInt32();

            if (count == -1)
                return entry;

            entry.FileTypes = new List<PurgeHistoryEntry.FileType>();

            for (int i = 0; i < count; i ++)
            {
                PurgeHistoryEntry.FileType fileType = new PurgeHistoryEntry.FileType();
                fileType.Extension = reader.ReadString();
                fileType.StorageSizeInBytes = reader.ReadInt64();
                fileType.NumRevisions = reader.ReadInt32();

                entry.FileTypes.Add(fileType);
            }

            return entry;
        }

        /// <summary>
        /// Numbers each distinct non-null owner in order of first appearance; for example, owners
        /// A, B, A, null give A→0 and B→1.
        /// </summary>
        static Dictionary<SEID, int> CalculateSeidIndex(
            List<PurgeHistoryEntry> historyEntries)
        {
            Dictionary<SEID, int> result = new Dictionary<SEID, int>();

            foreach (PurgeHistoryEntry entry in historyEntries)
            {
                if (entry.Owner == null || result.ContainsKey(entry.Owner))
                    continue;

                // result.Count before insertion is the next free index, so the indices run densely
                // from zero.
                result[entry.Owner] = result.Count;
            }

            return result;
        }

        static void SerializeSeidsIndex(
            Dictionary<SEID, int> seidsIndex,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt32(seidsIndex.Count);

            // Ordering by index makes each SEID's position in the stream equal to its index, which
            // the reader's array lookup relies on.
            foreach (KeyValuePair<SEID, int> entry in seidsIndex.OrderBy(
                entry => entry.Value))
            {
                SerializedSecurityObjectManager.SerializeSEID(entry.Key, writer);
            }
        }

        static SEID[] DeserializeSeidsIndex(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<SEID> result = new List<SEID>();

            for (int i = 0; i < count; i++)
                result.Add(SerializedSecurityObjectManager.DeserializeSEID(reader));

            return result.ToArray();
        }

        public byte Version = 0;
    }
}
