/*
 * Serializes an optional purge report as a nested tree of file types, items and revisions, writing
 * repeated values only once through lookup tables. Before writing, CalculateIndexesFromPurgeReport
 * walks the whole tree and gives each distinct owner SEID, revision comment and branch name a
 * position in first-seen order. The three tables are written first, then the report body, where
 * each such value is replaced by its Int32 position, or by -1 for null. Deserialize reads the
 * tables into arrays and maps positions back through GetValueFromIndex. At every level of the tree
 * a null list is written as count -1, which keeps it distinct from an empty list. The file also
 * holds a small helper that writes a string list.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Purge;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class PurgeReportMessage : INetworkMessage
    {
        public byte Version = 0;

        public PurgeReport PurgeReport;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // A boolean presence flag precedes the report, so Deserialize leaves PurgeReport null
            // when the flag is false and reads nothing more.
            writer.WriteBool(PurgeReport != null);
            if (PurgeReport == null)
                return;

            SerializePurgeReport(PurgeReport, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            if (!reader.ReadBoolean())
                return;

            PurgeReport = DeserializePurgeReport(reader);
        }

        static void SerializePurgeReport(
            PurgeReport purgeReport,
            PlasticBinaryWriter writer)
        {
            // Each dictionary maps a value to its table position. They must be filled completely
            // before anything is written, because the body refers to positions that the reader
            // resolves from tables it has already read.
            Dictionary<SEID, int> seidsIndex = new Dictionary<SEID, int>();
            Dictionary<string, int> commentsIndex = new Dictionary<string, int>();
            Dictionary<string, int> branchNamesIndex = new Dictionary<string, int>();

            CalculateIndexesFromPurgeReport(
                purgeReport,
                seidsIndex,
                commentsIndex,
                branchNamesIndex);

            // The tables are emitted in this order (SEIDs, comments, branch names), and
            // DeserializePurgeReport reads them in the same order.
            SerializeSeidsIndex(seidsIndex, writer);
            SerializeStringIndex(commentsIndex, writer);
            SerializeStringIndex(branchNamesIndex, writer);

            SerializedObjectManager.SerializeGUID(purgeReport.Id, writer);
            writer.WriteByte((byte)purgeReport.Status);
            writer.WriteString(purgeReport.RepositoryName);
            // The report's own owner is the first value added to seidsIndex, so a non-null owner
            // always gets position 0.
            writer.WriteInt32(GetPositionFromIndex(purgeReport.Owner, seidsIndex));
            // FinishedUtcTimeStamp is reduced to its ticks, and the reader rebuilds it with
            // DateTimeKind.Utc whatever the original Kind was.
            writer.WriteInt64(purgeReport.FinishedUtcTimeStamp.Ticks);

            SerializeFileTypes(
                purgeReport.FileTypes,
                seidsIndex,
                commentsIndex,
                branchNamesIndex,
                writer);
        }

        private static PurgeReport DeserializePurgeReport(PlasticBinaryReader reader)
        {
            SEID[] seidsIndex = DeserializeSeidsIndex(reader);
            string[] commentsIndex = DeserializeStringIndex(reader);
            string[] branchNamesIndex = DeserializeStringIndex(reader);

            var report = new PurgeReport();

            report.Id = SerializedObjectManager.DeserializeGUID(reader);
            report.Status = (PurgeStatus)reader.ReadByte();
            report.RepositoryName = reader.ReadString();
            // The owner position is checked by GetValueFromIndex: -1 restores null, and any other
            // position outside the SEID table throws InvalidDataException.
            report.Owner = GetValueFromIndex(reader.ReadInt32(), seidsIndex);
            report.FinishedUtcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);

            report.FileTypes = DeserializeFileTypes(
                seidsIndex,
                commentsIndex,
                branchNamesIndex,
                reader);

            return report;
        }

        static void SerializeFileTypes(
            List<PurgeReport.FileType> fileTypes,
            Dictionary<SEID, int> seidsIndex,
            Dictionary<string, int> commentsIndex,
            Dictionary<string, int> branchNamesIndex,
            PlasticBinaryWriter writer)
        {
            if (fileTypes == null)
            {
                // -1 marks a null list so the reader can return null; a count of 0 means an empty,
                // non-null list.
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(fileTypes.Count);

            foreach (PurgeReport.FileType fileType in fileTypes)
            {
                writer.WriteString(fileType.Extension);
                writer.WriteInt32(fileType.NumRevisions);
                writer.WriteInt64(fileType.StorageSizeInBytes);

                SerializeItems(
                    fileType.Items,
                    seidsIndex,
                    commentsIndex,
                    branchNamesIndex,
                    writer);
            }
        }

        static List<PurgeReport.FileType> DeserializeFileTypes(
            SEID[] seidsIndex,
            string[] commentsIndex,
            string[] branchNamesIndex,
            PlasticBinaryReader reader)
        {
            // A count of -1 gives null, while a count below -1 gives an empty list because the
            // loop body never runs.
            int fileTypesCount = reader.ReadInt32();
            if (fileTypesCount == -1)
                return null;

            var fileTypes = new List<PurgeReport.FileType>();

            for (int i = 0; i < fileTypesCount; i++)
            {
                var fileType = new PurgeReport.FileType();
                fileType.Extension = reader.ReadString();
                fileType.NumRevisions = reader.ReadInt32();
                fileType.StorageSizeInBytes = reader.ReadInt64();
                fileType.Items = DeserializeItems(
                    seidsIndex,
                    commentsIndex,
                    branchNamesIndex,
                    reader);

                fileTypes.Add(fileType);
            }

            return fileTypes;
        }

        static void SerializeItems(
            List<PurgeReport.Item> items,
            Dictionary<SEID, int> seidsIndex,
            Dictionary<string, int> commentsIndex,
            Dictionary<string, int> branchNamesIndex,
            PlasticBinaryWriter writer)
        {
            if (items == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(items.Count);

            foreach (PurgeReport.Item item in items)
            {
                writer.WriteString(item.Path);
                writer.WriteInt32(item.NumRevisions);
                writer.WriteInt64(item.StorageSizeInBytes);

                SerializeRevisions(
                    item.Revisions,
                    seidsIndex,
                    commentsIndex,
                    branchNamesIndex,
                    writer);
            }
        }

        static List<PurgeReport.Item> DeserializeItems(
            SEID[] seidsIndex,
            string[] commentsIndex,
            string[] branchNamesIndex,
            PlasticBinaryReader reader)
        {
            var itemsCount = reader.ReadInt32();
            if (itemsCount == -1)
                return null;

            var items = new List<PurgeReport.Item>();
            for(int i = 0; i < itemsCount; i++)
            {
                var item = new PurgeReport.Item();
                item.Path = reader.ReadString();
                item.NumRevisions = reader.ReadInt32();
                item.StorageSizeInBytes = reader.ReadInt64();
                item.Revisions = DeserializeRevisions(
                    seidsIndex,
                    commentsIndex,
                    branchNamesIndex,
                    reader);

                items.Add(item);
            }

            return items;
        }

        static void SerializeRevisions(
            List<PurgeReport.Revision> revisions,
            Dictionary<SEID, int> seidsIndex,
            Dictionary<string, int> commentsIndex,
            Dictionary<string, int> branchNamesIndex,
            PlasticBinaryWriter writer)
        {
            if (revisions == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(revisions.Count);

            foreach (var revision in revisions)
            {
                // Each revision writes, in order, its Id, size, changeset id and creation ticks,
                // then three table positions for comment, branch name and owner;
                // DeserializeRevisions reads the same sequence.
                writer.WriteInt32(revision.Id);
                writer.WriteInt64(revision.StorageSizeInBytes);
                writer.WriteInt32(revision.ChangesetId);
                writer.WriteInt64(revision.CreationUtcTimeStamp.Ticks);
                // Example: three revisions commented "fix", "doc", "fix" with no earlier comments
                // produce the comment table ["fix", "doc"] and write positions 0, 1, 0 here, so
                // the repeated text is stored only once.
                writer.WriteInt32(GetPositionFromIndex(revision.Comment, commentsIndex));
                writer.WriteInt32(GetPositionFromIndex(revision.BranchName, branchNamesIndex));
                writer.WriteInt32(GetPositionFromIndex(revision.Owner, seidsIndex));
            }
        }

        static List<PurgeReport.Revision> DeserializeRevisions(
            SEID[] seidsIndex,
            string[] commentsIndex,
            string[] branchNamesIndex,
            PlasticBinaryReader reader)
        {
            int revisionsCount = reader.ReadInt32();
            if (revisionsCount == -1)
                return null;

            var revisions = new List<PurgeReport.Revision>();

            for(int i = 0; i < revisionsCount; i++)
            {
                var revision = new PurgeReport.Revision();
                revision.Id = reader.ReadInt32();
                revision.StorageSizeInBytes = reader.ReadInt64();
                revision.ChangesetId = reader.ReadInt32();
                // The tick count is turned back into a DateTime marked as UTC, mirroring the
                // report's finish timestamp.
                revision.CreationUtcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                revision.Comment = GetValueFromIndex(reader.ReadInt32(), commentsIndex);
                revision.BranchName = GetValueFromIndex(reader.ReadInt32(), branchNamesIndex);
                revision.Owner = GetValueFromIndex(reader.ReadInt32(), seidsIndex);

                revisions.Add(revision);
            }

            return revisions;
        }

        static void CalculateIndexesFromPurgeReport(
            PurgeReport purgeReport,
            Dictionary<SEID, int> seidsIndex,
            Dictionary<string, int> commentsIndex,
            Dictionary<string, int> branchNamesIndex)
        {
            // The report owner is added before any revision owner, which fixes it at position 0
            // when present.
            AddValueToIndex(purgeReport.Owner, seidsIndex);

            if (purgeReport.FileTypes == null)
                return;

            foreach(var fileType in purgeReport.FileTypes)
            {
                // Null lists are skipped here exactly where the serializers write -1. As a result,
                // every non-null value that later reaches GetPositionFromIndex has been added, and
                // the dictionary lookup finds it.
                if (fileType.Items == null)
                    continue;

                foreach(var item in fileType.Items)
                {
                    if (item.Revisions == null)
                        continue;

                    foreach(var revision in item.Revisions)
                    {
                        AddValueToIndex(revision.Owner, seidsIndex);
                        AddValueToIndex(revision.Comment, commentsIndex);
                        AddValueToIndex(revision.BranchName, branchNamesIndex);
                    }
                }
            }
        }

        static void SerializeSeidsIndex(
            Dictionary<SEID, int> seidsIndex,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt32(seidsIndex.Count);

            // Entries are written ordered by their assigned position, so the n-th SEID read back
            // lands at array index n, which is what the positions in the body refer to. Positions
            // have no gaps because AddValueToIndex assigns index.Count.
            foreach (var entry in seidsIndex.OrderBy(entry => entry.Value))
                SerializedSecurityObjectManager.SerializeSEID(entry.Key, writer);
        }

        static SEID[] DeserializeSeidsIndex(
            PlasticBinaryReader reader)
        {
            int seidsCount = reader.ReadInt32();
            var seids = new List<SEID>();

            for (int i = 0; i < seidsCount; i++)
                seids.Add(SerializedSecurityObjectManager.DeserializeSEID(reader));

            return seids.ToArray();
        }

        static void SerializeStringIndex(
            Dictionary<string, int> index,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt32(index.Count);

            // Same ordering rule as the SEID table, applied to comments and branch names.
            foreach (var entry in index.OrderBy(entry => entry.Value))
                writer.WriteString(entry.Key);
        }

        static string[] DeserializeStringIndex(
            PlasticBinaryReader reader)
        {
            int stringsCount = reader.ReadInt32();
            var strings = new List<string>();

            // Each string is trimmed on read, so leading or trailing whitespace in a comment or
            // branch name is not kept after the round trip; the positions are unaffected.
            for (int i = 0; i < stringsCount; i++)
                strings.Add(reader.ReadString().Trim());

            return strings.ToArray();
        }

        /// <summary>
        /// Adds a value at the next free position (the current count) and ignores null and values
        /// already present. Positions therefore run 0, 1, 2 without gaps, and duplicates share the
        /// first position given.
        /// </summary>
        static void AddValueToIndex<T>(
            T value,
            Dictionary<T, int> index)
            where T : class
        {
            if (value == null)
                return;

            if (index.ContainsKey(value))
                return;

            index[value] = index.Count;
        }

        /// <summary>
        /// Null maps to -1; any other value must already be in the index, or the dictionary lookup
        /// throws.
        /// </summary>
        static int GetPositionFromIndex<T>(
            T value,
            Dictionary<T, int> index)
            where T : class
        {
            if (value == null)
                return -1;

            return index[value];
        }

        /// <summary>
        /// Inverse of GetPositionFromIndex: -1 gives null and positions 0 to Length-1 give the
        /// table entry. Anything else, such as -2 or a position equal to the table length, throws
        /// InvalidDataException with the bad position in its message.
        /// </summary>
        static T GetValueFromIndex<T>(
            int position,
            T[] index)
            where T : class
        {
            if (position == -1)
                return null;

            if (position < 0 || position >= index.Length)
                throw new InvalidDataException(
                    "Index position out of range: " + position);

            return index[position];
        }
    }

    /// <summary>
    /// Writes a string list as an Int32 count followed by each string, with no null marker, so the
    /// list passed in must be non-null. Reading a negative count yields an empty list.
    /// </summary>
    internal static class CloakedRulesSerializer
    {
        internal static void SerializeCloakedRules(
            List<string> cloakedRules, PlasticBinaryWriter writer)
        {
            writer.WriteInt32(cloakedRules.Count);
            foreach (string cloakedRule in cloakedRules)
                writer.WriteString(cloakedRule);
        }

        internal static List<string> DeserializeCloakedRules(
            PlasticBinaryReader reader)
        {
            int cloakedRulesCount = reader.ReadInt32();

            List<string> cloakedRules = new List<string>();

            for (int i = 0; i < cloakedRulesCount; ++i)
            {
                cloakedRules.Add(
                    reader.ReadString());
            }

            return cloakedRules;
        }
    }
}
