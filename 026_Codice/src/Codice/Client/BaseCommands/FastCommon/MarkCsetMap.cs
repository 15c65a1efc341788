/*
 * Keeps a two-way map between fast-import/export marks and changeset ids, loaded from an import
 * marks file and mirrored to an export marks file. The constructor loads any existing pairs, opens
 * the export file (overwriting it) and writes every loaded pair back out, so the export file
 * starts with the imported marks. Each later Add records the pair in both maps and appends one
 * flushed line. Lookups return -1 when the key is unknown. Close releases the export writer.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.FastCommon
{
    internal class MarkCsetMap
    {
        public MarkCsetMap(
            string importMarksFile,
            string exportMarksFile)
        {
            mImportMarksFile = importMarksFile;
            mExportMarksFile = exportMarksFile;

            Initialize();
        }

        void Initialize()
        {
            // Loading runs first so the pairs read from the import file are in memory when
            // SaveMarks rewrites them. The reader is also closed before the writer opens, which
            // matters when both settings name the same file.
            LoadMarks();

            mWriter = InitMarksWriter();
            SaveMarks();
        }

        /// <summary>
        /// Initializes the export marks writer
        /// </summary>
        StreamWriter InitMarksWriter()
        {
            // A null or empty export path disables writing, and every save method then returns
            // early.
            if (String.IsNullOrEmpty(mExportMarksFile))
                return null;

            return new StreamWriter(mExportMarksFile, false); // don't append, overwrite
        }

        /// <summary>
        /// Adds a mark-cset pair
        /// </summary>
        internal void Add(long mark, long csetId)
        {
            // Dictionary.Add throws ArgumentException when the mark or the changeset id is already
            // present, so each mark and each changeset id may appear only once.
            mMarkCsetId.Add(mark, csetId);
            mCsetIdMark.Add(csetId, mark);

            SaveMark(mark, csetId);
        }

        void SaveMarks()
        {
            if (mWriter == null)
                return;

            foreach (long key in mMarkCsetId.Keys)
            {
                SaveSingleMark(key, mMarkCsetId[key]);
            }
            mWriter.Flush();
        }

        void SaveMark(long mark, long csetId)
        {
            if (mWriter == null)
                return;

            SaveSingleMark(mark, csetId);
            mWriter.Flush();
        }

        void SaveSingleMark(long mark, long csetId)
        {
            // Each pair is one text line with the mark, a space and the changeset id, e.g. mark 5
            // and changeset 1234 give "5 1234", the format LoadMarks parses.
            mWriter.WriteLine("{0} {1}", mark, csetId);
        }

        internal long GetCsetIdFromMark(long mark)
        {
            if (!mMarkCsetId.ContainsKey(mark))
                return -1;

            return mMarkCsetId[mark];
        }

        internal long GetMarkFromCsetId(long csetId)
        {
            if (!mCsetIdMark.ContainsKey(csetId))
                return -1;

            return mCsetIdMark[csetId];
        }

        internal void Close()
        {
            if (mWriter == null)
                return;

            mWriter.Close();
        }

        void LoadMarks()
        {
            string marksFileToRead = mImportMarksFile;

            // A missing file, or a null path, leaves both maps empty.
            if (!File.Exists(marksFileToRead))
                return;

            StreamReader reader = new StreamReader(marksFileToRead);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first two space-separated fields are used. A line with one field
                    // makes parts[1] throw IndexOutOfRangeException, and a non-numeric field makes
                    // long.Parse throw FormatException.
                    string[] parts = line.Split(' ');

                    long mark = long.Parse(parts[0]);
                    long csetId = long.Parse(parts[1]);

                    mMarkCsetId.Add(mark, csetId);
                    mCsetIdMark.Add(csetId, mark);
                }
            }
            finally
            {
                reader.Close();
            }
        }

        internal long GetMaxMarkValue()
        {
            // Starts at 0, so an empty map returns 0 and negative marks never win, e.g. marks 3, 7
            // and 2 give 7.
            long maxValue = 0;

            foreach (long mark in mMarkCsetId.Keys)
            {
                if (mark > maxValue)
                    maxValue = mark;
            }

            return maxValue;
        }

        string mImportMarksFile;
        string mExportMarksFile;
        Dictionary<long, long> mMarkCsetId = new Dictionary<long, long>();
        Dictionary<long, long> mCsetIdMark = new Dictionary<long, long>();

        StreamWriter mWriter = null;
    }
}
