/*
 * Splits a string into line ranges and answers which lines an offset or a selection falls on.
 * GetLineRanges builds the ordered list that GetLinesInSelection and GetLineNumber then scan, so
 * the index of a range in that list serves as its zero-based line number.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class LineRangeFinder
    {
        static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger("Mergetool");

        private const string EOL_RN = "\r\n";
        private const char EOL_R = '\r';
        private const char EOL_N = '\n';

        /// <summary>
        /// Scans the text once. Each range holds where the line starts, where its terminator starts
        /// and where the next line begins. For "a\r\nb\rc\n" the result is (0,1,3), (3,4,5),
        /// (5,6,7) and a final empty (7,7,7).
        /// </summary>
        public static List<LineRange> GetLineRanges(string text)
        {
            List<LineRange> rangeList = new List<LineRange>();

            // Null yields an empty list, while an empty string still yields the single range
            // (0,0,0) added at the end.
            if (text == null)
                return rangeList;

            int debugTick = System.Environment.TickCount;

            int lineInitialOffset = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (c == EOL_N) {
                    rangeList.Add(
                        new LineRange(
                            lineInitialOffset,
                            i,
                            i + 1));

                    lineInitialOffset = i + 1;

                    continue;
                }

                if (c == EOL_R) {
                    // A \r followed by \n is one terminator two characters long; i++ skips the \n
                    // so it does not end a second, empty line.
                    if (i + 1 < text.Length && text[i + 1] == EOL_N) {
                        rangeList.Add(
                            new LineRange(
                                lineInitialOffset,
                                i,
                                i + 2));
                        lineInitialOffset = i + 2;
                        i++;

                        continue;
                    }

                    // A \r not followed by \n ends a line on its own.
                    rangeList.Add(
                        new LineRange(
                            lineInitialOffset,
                            i,
                            i + 1));
                    lineInitialOffset = i + 1;
                }
            }

            mLog.DebugFormat("LineRangeFinder.GetLineRanges: {0} ms", System.Environment.TickCount - debugTick);

            // Added even when the text ends with a terminator, so for non-null text the count of
            // ranges is the count of terminators plus one.
            rangeList.Add(
                new LineRange(
                    lineInitialOffset,
                    text.Length,
                    text.Length)); // last line can have a length = 0 and doesn't have terminator

            return rangeList;
        }

        /// <summary>
        /// True for any non-empty string whose first character is \r or \n, so a longer string that
        /// merely starts with one also counts.
        /// </summary>
        public static bool IsLineTerminator(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            return text == EOL_RN || text[0] == EOL_R || text[0] == EOL_N;
        }

        public static List<int> GetLinesInSelection(List<LineRange> lineRanges, LineRange selection)
        {
            List<int> lines = new List<int>();
            for (int i = 0; i < lineRanges.Count; i++)
            {
                if (LineRangeContainsSelection(lineRanges[i], selection))
                    lines.Add(i);

                // Relies on the ranges being in ascending order, as GetLineRanges builds them:
                // once a line starts past the selection's end, no later line can touch it. The
                // line that triggers the stop has already been tested above.
                if (lineRanges[i].StartOffset > selection.EndOffsetIncludingLineTerminator)
                    return lines;
            }

            return lines;
        }

        /// <summary>
        /// Linear search for the first range whose Contains accepts the offset. Returns -1 for null
        /// ranges or when nothing matches.
        /// </summary>
        public static int GetLineNumber(List<LineRange> ranges, int offset)
        {
            if (ranges == null)
                return -1;

            for (int idx = 0; idx < ranges.Count; ++idx)
            {
                if (ranges[idx].Contains(offset))
                    return idx;
            }

            return -1;
        }

        /// <summary>
        /// A line counts as selected if it holds the selection's start or end, or lies strictly
        /// inside the selection, which covers the middle lines of a multi-line selection.
        /// </summary>
        static bool LineRangeContainsSelection(LineRange lineRange, LineRange selection)
        {
            if (lineRange.Contains(selection.StartOffset))
                return true;

            if (lineRange.Contains(selection.EndOffset))
                return true;

            if (lineRange.StartOffset > selection.StartOffset &&
               lineRange.EndOffset < selection.EndOffset)
                return true;

            return false;
        }
    }
}
