/*
 * Describes one line as offsets into a text: where the line starts, where its text ends
 * (exclusive), and where its line terminator ends.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public class LineRange
    {
        public int StartOffset { get { return mStartOffset; } }
        public int EndOffset { get { return mEndOffset; } }
        public int EndOffsetIncludingLineTerminator { get { return mEndOffsetIncludingLineTerminator; } }

        public LineRange(int startOffset, int endOffset, int endOffsetIncludingLineTerminator)
        {
            mStartOffset = startOffset;
            mEndOffset = endOffset;
            mEndOffsetIncludingLineTerminator = endOffsetIncludingLineTerminator;
        }

        public bool Contains(int position)
        {
            // Both bounds are inclusive, so the EndOffset position itself counts; for the range
            // (0, 2, 4), Contains(2) is true and Contains(3) is false.
            return mStartOffset <= position && mEndOffset >= position;
        }

        int mStartOffset;
        int mEndOffset;
        int mEndOffsetIncludingLineTerminator;
    }
}
