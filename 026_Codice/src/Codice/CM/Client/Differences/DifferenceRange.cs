/*
 * Immutable line-range values: DifferenceRange holds a start and end line, and MoveBlock pairs a
 * range in the base text with its counterpart in the compared text, either from two ready ranges
 * or built from four line numbers.
 */
namespace Codice.CM.Client.Differences
{
    public class DifferenceRange
    {
        int mStartLine;
        int mEndLine;

        public int StartLine
        {
            get { return mStartLine; }
        }

        public int EndLine
        {
            get { return mEndLine; }
        }

        public DifferenceRange(
            int startLine,
            int endLine)
        {
            mStartLine = startLine;
            mEndLine = endLine;
        }
    }

    public class MoveBlock
    {
        DifferenceRange mBaseRange;
        DifferenceRange mCompareRange;

        public DifferenceRange BaseRange
        {
            get { return mBaseRange; }
        }

        public DifferenceRange CompareRange
        {
            get { return mCompareRange; }
        }

        public MoveBlock(
            DifferenceRange baseRange,
            DifferenceRange compareRange)
        {
            mBaseRange = baseRange;
            mCompareRange = compareRange;
        }

        /// <summary>
        /// Argument order is base start, base end, compare start, compare end.
        /// </summary>
        public MoveBlock(
            int baseStartLine, int baseEndLine,
            int compareStartLine, int compareEndLine)
            : this(new DifferenceRange(baseStartLine, baseEndLine),
                new DifferenceRange(compareStartLine, compareEndLine))
        {
        }
    }
}
