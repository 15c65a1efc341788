/*
 * Converts replication command options into security-ID translation settings: a mode keyword
 * becomes an enum value, and a file path becomes a translation table. The table file is read line
 * by line as semicolon-separated old and new names.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands.Replication
{
    public static class SEIDTranslator
    {
        /// <summary>
        /// A null or empty value defaults to translating by name. Matching is case-insensitive, and
        /// any unrecognized keyword falls back to copy.
        /// </summary>
        public static EnumReplicationSEIDTranslationMode 
            GetTranslationMode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return EnumReplicationSEIDTranslationMode.estmTranslateByName;

            switch (value.ToLowerInvariant())
            {
                case "copy":
                    return EnumReplicationSEIDTranslationMode.estmCopy;

                case "name":
                    return EnumReplicationSEIDTranslationMode.estmTranslateByName;

                case "table":
                    return EnumReplicationSEIDTranslationMode.estmUseTranslationTable;
            }

            return EnumReplicationSEIDTranslationMode.estmCopy;
        }

        /// <summary>
        /// Returns null when the path is empty, the file does not exist, or the file has no lines.
        /// </summary>
        public static SEIDTranslationTable GetTranslationTable(string file)
        {
            if (string.IsNullOrEmpty(file))
                return null;

            if (!File.Exists(file))
                return null;

            List<SEIDTranslationEntry> lines = new List<SEIDTranslationEntry>();

            StreamReader sr = new StreamReader(file);
            try
            {
                int lineNumber = 0;

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Fields past the second are ignored, and the old and new names are trimmed of
                    // surrounding whitespace.
                    string[] data = line.Split(DELIMITER);

                    // A line without a semicolon, including a blank line, aborts the whole read.
                    // The reported line number counts from zero.
                    if (data.Length < 2)
                        throw new CmException("REPLICATION_ERROR_WRONGENTRYINTRANSLATIONTABLE",
                            lineNumber);

                    SEIDTranslationEntry entry = new SEIDTranslationEntry();

                    entry.OldName = data[0].Trim();
                    entry.NewName = data[1].Trim();

                    lines.Add(entry);

                    lineNumber++;
                }
            }
            finally
            {
                // Closing in finally releases the file even when a malformed line throws.
                sr.Close();
            }

            if (lines.Count == 0)
                return null;

            return new SEIDTranslationTable() { Entries = lines.ToArray() };
        }

        const char DELIMITER = ';';
    }
}
