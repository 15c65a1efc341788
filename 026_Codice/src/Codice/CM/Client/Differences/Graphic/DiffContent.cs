/*
 * Stores a text together with the offsets of its lines, so that line text, line terminators and
 * spans of lines can be cut out with Substring. Build and the single-argument UpdateContent
 * compute the offsets with LineRangeFinder. The two-argument UpdateContent relies on the caller to
 * pass ranges that match the text. Line numbers are zero-based indexes into the range list.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffContent : IDiffContent
    {
        public string TextFile { get { return mRawTextFile; } }
        public List<LineRange> LineRanges { get { return mLineRanges; } }

        DiffContent(string rawTextFile, List<LineRange> lineRanges)
        {
            mRawTextFile = rawTextFile;
            mLineRanges = lineRanges;
        }

        public static DiffContent Build(string rawTextFile)
        {
            return new DiffContent(rawTextFile, LineRangeFinder.GetLineRanges(rawTextFile));
        }

        /// <summary>
        /// The text and its ranges are replaced together, and the ranges must describe this exact
        /// text, or the Substring calls cut other spans or throw.
        /// </summary>
        public void UpdateContent(string rawTextFile, List<LineRange> lineRanges)
        {
            mRawTextFile = rawTextFile;
            mLineRanges = lineRanges;
        }

        internal void UpdateContent(string rawTextFile)
        {
            UpdateContent(rawTextFile, LineRangeFinder.GetLineRanges(rawTextFile));
        }

        string IDiffContent.Text
        {
            get { return mRawTextFile; }
        }

        int IDiffContent.NumLines
        {
            get { return mLineRanges.Count; }
        }

        string IDiffContent.GetLineText(int line)
        {
            // An index outside the range list throws from the List indexer.
            LineRange lineRange = mLineRanges[line];
            return mRawTextFile.Substring(lineRange.StartOffset,
                 lineRange.EndOffset - lineRange.StartOffset);
        }

        string IDiffContent.GetLineTerminator(int line)
        {
            LineRange lineRange = mLineRanges[line];
            // For a line "ab\r\n" at offset 0 the range is (0, 2, 4), which gives the text "ab"
            // and the terminator "\r\n".
            return mRawTextFile.Substring(
                lineRange.EndOffset,
                lineRange.EndOffsetIncludingLineTerminator - lineRange.EndOffset);
        }

        string IDiffContent.GetLineTextIncludingLineTerminator(int line)
        {
            LineRange lineRange = mLineRanges[line];
            return mRawTextFile.Substring(lineRange.StartOffset,
                 lineRange.EndOffsetIncludingLineTerminator - lineRange.StartOffset);
        }

        string IDiffContent.GetTextRange(int initialLine, int endLine)
        {
            LineRange initialLineRange = mLineRanges[initialLine];
            LineRange endLineRange = mLineRanges[endLine];

            // Both end lines are included: the span runs from the start of initialLine through the
            // terminator of endLine.
            return mRawTextFile.Substring(initialLineRange.StartOffset,
                endLineRange.EndOffsetIncludingLineTerminator - initialLineRange.StartOffset);
        }

        string mRawTextFile;
        List<LineRange> mLineRanges;
    }
}
