/*
 * Parses mark references in fast-import lines ("mark :N", "from :N" or a bare ":N") and keeps the
 * last number parsed successfully for callers to fetch through GetLastMark. Merge lines are only
 * detected, and the text after "merge :" is returned unparsed.
 */
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class MarkReader
    {
        internal bool ProcessMark(ImportFileReader reader)
        {
            return Process(reader, MARK_WITH_PARAM);
        }

        internal bool ProcessFrom(ImportFileReader reader)
        {
            return Process(reader, FROM_WITH_PARAM);
        }

        internal bool ProcessEmptyMark(string line)
        {
            return ReadMark(line, MARK);
        }

        internal int GetLastMark()
        {
            return mLastReadMark;
        }

        internal bool IsMerge(ImportFileReader reader)
        {
            var line = reader.GetCurrentLine();
            return line.StartsWith(MERGE_MARK);
        }

        internal string ReadMerge(ImportFileReader reader)
        {
            var line = reader.GetCurrentLine();
            return line.Substring(MERGE_MARK.Length);
        }

        bool Process(ImportFileReader reader, string markText)
        {
            // A line without the expected prefix returns false without logging, so callers can try
            // other commands on the same line.
            if (!reader.GetCurrentLine().StartsWith(markText))
                return false;

            return ReadMark(reader.GetCurrentLine(), markText);
        }

        bool ReadMark(string line, string markText)
        {
            // The prefix is cut off and the rest is trimmed, e.g. "from :42" gives 42.
            string markParam = line.Substring(markText.Length);

            int readMark = -1;

            // On a parse failure the error is logged and mLastReadMark keeps its previous value.
            if (!int.TryParse(markParam.Trim(), out readMark))
            {
                mLog.ErrorFormat("Error parsing mark. Command is: {0}", line);
                return false;
            }
            mLastReadMark = readMark;

            mLog.DebugFormat("Read {0} [{1}]", markText, mLastReadMark);
            return true;
        }

        /// <summary>
        /// Stays -1 until the first successful ReadMark.
        /// </summary>
        int mLastReadMark = -1;

        static readonly ILog mLog = LogManager.GetLogger("fast-import");

        const string MERGE_MARK = "merge :";
        const string MARK_WITH_PARAM = "mark :";
        const string FROM_WITH_PARAM = "from :";
        const string MARK = ":";
    }
}
