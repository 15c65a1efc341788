/*
 * Renders file information records in one of three ways: as fixed "Name: value" lines for a chosen
 * set of fields, through a user format with named placeholders, or as XML with unwanted fields
 * left out. A single static name table maps each field name, case-insensitively, to the position
 * of its value in the argument list that GetFileInfoString passes to string.Format. Both text
 * paths therefore first turn names into numeric placeholders and then format every record with the
 * same string. GetFlagsFromOutputFormat reads the same names to tell callers whether lock or
 * head-revision data will be needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class FileInfoPrinter
    {
        /// <summary>
        /// Builds one format line per field, such as "Size: {3}" plus a newline, then formats every
        /// record with the combined string, so each record prints as a block with one line per
        /// field. A null field list prints every field in the table. An unknown field name makes
        /// GetEntry throw while the format is being built, before anything is printed.
        /// </summary>
        internal static void Print(
            IList<FileInfo>fileInfos,
            ICmdNotifier notifier,
            ICollection<string> fields)
        {
            if (fields == null)
                fields = Mappings.GetAllFields();

            StringBuilder builder = new StringBuilder();

            FieldsMapping.Entry entry;

            foreach (string field in fields)
            {
                entry = Mappings.GetEntry(field);

                builder.Append(string.Format("{0}: {{{1}}}{2}",
                    entry.UserName,
                    entry.Index,
                    System.Environment.NewLine));
            }

            string format = builder.ToString();

            foreach (FileInfo fileInfo in fileInfos)
                notifier.NotifyMessage(GetFileInfoString(fileInfo, format));
        }

        /// <summary>
        /// Expects placeholders written with field names, such as "{ClientPath} {Size}", and
        /// rewrites them once to "{0} {3}" before formatting every record. Alignment or format
        /// parts after the name, as in "{Size,10}", are kept, because only the "{Name" part is
        /// replaced.
        /// </summary>
        internal static void PrintFormat(
            IList<FileInfo> fileInfos,
            ICmdNotifier notifier,
            string format)
        {
            format = TranslateFormatString(format);

            foreach (FileInfo fileInfo in fileInfos)
                notifier.NotifyMessage(GetFileInfoString(fileInfo, format));
        }

        /// <summary>
        /// Serializes the records under a "FileInfos" root. Every table field not named in
        /// xmlFields is passed as one to ignore, so a null or empty xmlFields ignores none and
        /// writes all fields.
        /// </summary>
        internal static void PrintXml(
            IList<FileInfo> fileInfos,
            XmlOutputConfig xmlOutputConfig,
            List<string> xmlFields)
        {
            string[] fieldsToIgnore = GetFieldsToIgnore(xmlFields);

            XmlOutputSerializer.Serialize(
                xmlOutputConfig, fileInfos, "FileInfos", typeof(FileInfo), fieldsToIgnore);
        }

        /// <summary>
        /// Tells the caller which extra data the requested output needs. With neither a format nor
        /// fields, all data is asked for; a format, when given, takes the place of the field list.
        /// Only the lock-related names add LockInfo and only RevisionHeadChangeset adds
        /// HeadRevisionInfo, so "{ClientPath} {LockedBy}" gives LockInfo alone and "{Size}" gives
        /// None.
        /// </summary>
        internal static FileInfoFlags GetFlagsFromOutputFormat(
            string format, IList<string> fields)
        {
            if (format == null && (fields == null || fields.Count == 0))
                return FileInfoFlags.All;

            if (format != null)
                fields = GetFieldsFromFormatString(format);

            FileInfoFlags flags = FileInfoFlags.None;

            if (fields == null || fields.Count == 0)
                return flags;

            // Used as a case-insensitive set, so "lockedby" counts the same as "LockedBy" and
            // repeated names are harmless.
            Dictionary<string, object> fieldsDictionary =
                new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string field in fields)
                fieldsDictionary[field] = null;

            if (fieldsDictionary.ContainsKey("IsLocked") ||
                fieldsDictionary.ContainsKey("LockStatus") ||
                fieldsDictionary.ContainsKey("LockedBy") ||
                fieldsDictionary.ContainsKey("RetainedBy") ||
                fieldsDictionary.ContainsKey("LockedWhere"))
            {
                flags |= FileInfoFlags.LockInfo;
            }

            if (fieldsDictionary.ContainsKey("RevisionHeadChangeset"))
                flags |= FileInfoFlags.HeadRevisionInfo;

            return flags;
        }

        /// <summary>
        /// The argument order here is the index order of the FieldsMapping table, from ClientPath
        /// at 0 to RepSpec at 26. Adding or moving a value means changing both together, or
        /// placeholders will print the wrong field.
        /// </summary>
        static string GetFileInfoString(FileInfo fileInfo, string format)
        {
            return string.Format(
                format,
                fileInfo.ClientPath,
                fileInfo.RelativePath,
                fileInfo.ServerPath,
                fileInfo.Size,
                fileInfo.Hash,
                fileInfo.Owner,
                fileInfo.RevisionHeadChangeset,
                fileInfo.RevisionChangeset,
                fileInfo.Status,
                fileInfo.Type,
                fileInfo.Changelist,
                fileInfo.IsLocked,
                fileInfo.LockStatus,
                fileInfo.LockedBy,
                fileInfo.RetainedBy,
                fileInfo.LockedWhere,
                fileInfo.IsUnderXlink,
                fileInfo.UnderXlinkTarget,
                fileInfo.UnderXlinkPath,
                fileInfo.UnderXlinkWritable,
                fileInfo.UnderXlinkRelative,
                fileInfo.IsXlink,
                fileInfo.XlinkTarget,
                fileInfo.XlinkName,
                fileInfo.XlinkWritable,
                fileInfo.XlinkRelative,
                fileInfo.RepSpec);
        }

        static string TranslateFormatString(string format)
        {
            List<string> fields = GetFieldsFromFormatString(format);

            // Names are replaced in descending order so that a longer name is handled before any
            // name that is a prefix of it; in ascending order, replacing "{Foo" first would turn
            // "{FooBar}" into "{3Bar}".
            fields.Sort();
            fields.Reverse();

            foreach (string field in fields)
                format = format.Replace("{" + field, "{" +
                    Mappings.GetEntry(field).Index);

            return format;
        }

        /// <summary>
        /// Collects every run of letters that directly follows an opening brace, in order of
        /// appearance and with repeats. Any other character ends the name, so "{Size,10}" yields
        /// "Size", and a format without such placeholders yields an empty list.
        /// </summary>
        static List<string> GetFieldsFromFormatString(string format)
        {
            string pattern = @"[{]([A-Za-z]+)";

            List<string> result = new List<string>();

            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(format);

            string field;

            foreach (Match match in matches)
            {
                field = match.Groups[1].ToString();

                result.Add(field);
            }
            return result;
        }

        static string[] GetFieldsToIgnore(List<string> relevantFields)
        {
            if (relevantFields == null || relevantFields.Count == 0)
                return new string[0];

            // Sorted in place so BinarySearch can be used below; this reorders the caller's list.
            relevantFields.Sort();

            // Each lookup throws the invalid field error for an unknown name, so a bad request
            // stops here before serialization starts.
            foreach (string field in relevantFields)
            {
                FieldsMapping.Entry entry = Mappings.GetEntry(field);
            }

            List<string> fieldsToIgnore = new List<string>();

            foreach (string field in Mappings.GetAllFields())
            {
                if (relevantFields.BinarySearch(
                    field, StringComparer.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                fieldsToIgnore.Add(field);
            }

            return fieldsToIgnore.ToArray();
        }

        /// <summary>
        /// Table from field name to placeholder index and display names, with case-insensitive
        /// keys. The userField argument becomes only the lookup key, while UserName and XmlName are
        /// both set from xmlField; every call below passes the same text for both.
        /// </summary>
        class FieldsMapping
        {
            internal FieldsMapping()
            {
                AddMapping("ClientPath", 0, "ClientPath");
                AddMapping("RelativePath", 1, "RelativePath");
                AddMapping("ServerPath", 2, "ServerPath");
                AddMapping("Size", 3, "Size");
                AddMapping("Hash", 4, "Hash");
                AddMapping("Owner", 5, "Owner");
                AddMapping("RevisionHeadChangeset", 6, "RevisionHeadChangeset");
                AddMapping("RevisionChangeset", 7, "RevisionChangeset");
                AddMapping("Status", 8, "Status");
                AddMapping("Type", 9, "Type");
                AddMapping("Changelist", 10, "Changelist");

                AddMapping("IsLocked", 11, "IsLocked");
                AddMapping("LockStatus", 12, "LockStatus");
                AddMapping("LockedBy", 13, "LockedBy");
                AddMapping("RetainedBy", 14, "RetainedBy");
                AddMapping("LockedWhere", 15, "LockedWhere");

                AddMapping("IsUnderXlink", 16, "IsUnderXlink");
                AddMapping("UnderXlinkTarget", 17, "UnderXlinkTarget");
                AddMapping("UnderXlinkPath", 18, "UnderXlinkPath");
                AddMapping("UnderXlinkWritable", 19, "UnderXlinkWritable");
                AddMapping("UnderXlinkRelative", 20, "UnderXlinkRelative");

                AddMapping("IsXlink", 21, "IsXlink");
                AddMapping("XlinkTarget", 22, "XlinkTarget");
                AddMapping("XlinkName", 23, "XlinkName");
                AddMapping("XlinkWritable", 24, "XlinkWritable");
                AddMapping("XlinkRelative", 25, "XlinkRelative");

                AddMapping("RepSpec", 26, "RepSpec");
            }

            internal ICollection<string> GetAllFields()
            {
                return mEntries.Keys;
            }

            internal Entry GetEntry(string field)
            {
                Entry entry;

                if (mEntries.TryGetValue(field, out entry))
                    return entry;

                // An unknown name raises CmClientException carrying INVALID_FIELD_ERROR and the
                // offending name, which is how bad field or format input is rejected.
                throw new CmClientException("INVALID_FIELD_ERROR", field);
            }

            void AddMapping(
                string userField,
                int index,
                string xmlField)
            {
                Entry entry = new Entry();
                entry.Index = index;
                entry.XmlName = xmlField;
                entry.UserName = xmlField;

                // Dictionary.Add throws on a repeated key, including one that differs only in
                // case, so each name can be registered once.
                mEntries.Add(userField, entry);
            }

            internal class Entry
            {
                internal int Index;
                internal string XmlName;
                internal string UserName;
            }

            Dictionary<string, Entry> mEntries =
                new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One table shared by all calls, built when the class is first used and only read
        /// afterwards.
        /// </summary>
        static FieldsMapping Mappings = new FieldsMapping();
    }
}
