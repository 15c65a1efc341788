/*
 * Splits one DifferencesBlock into a pair of TextBlocks ready for a word-level diff. Each diff's
 * OldData feeds the base side and its NewData the compare side. The two sides are anchored at the
 * block's initial base and compare positions.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
    public class TextBlockGroup
    {
        private ComparisonMethodTypes mComparisionMethodType;
        private TextBlock mBaseData;
        private TextBlock mCompareData;

        public TextBlockGroup(DifferencesBlock diffBlock, ComparisonMethodTypes type)
        {
            mComparisionMethodType = type;

            List<LineComparable> lineInfoLeft = new List<LineComparable>();
            List<LineComparable> lineInfoRight = new List<LineComparable>();

            foreach (ItemDiff diff in diffBlock.Differences)
            {
                // Null data is skipped. An Added diff with null old data therefore adds only to
                // the compare side, a Removed diff only to the base side, and a Replaced diff to
                // both.
                if (diff.OldData != null)
                    lineInfoLeft.Add(GetLineFromDiffValue(diff.OldData));

                if (diff.NewData != null)
                    lineInfoRight.Add(GetLineFromDiffValue(diff.NewData));
            }
            mBaseData = new TextBlock(
                lineInfoLeft.ToArray(), 
                diffBlock.InitialBasePosition);
            mCompareData = new TextBlock(
                lineInfoRight.ToArray(),
                diffBlock.InitialComparePosition);
        }

        /// <summary>
        /// A LineComparable already computed for the line is reused and cleared from the line, so
        /// it is handed out once. Otherwise a new one is built with word splitting rather than
        /// character splitting. A value that is not an IDiffLine gives null.
        /// </summary>
        LineComparable GetLineFromDiffValue(object diffValue)
        {
            IDiffLine diffLine = diffValue as IDiffLine;

            if (diffLine == null)
                return null;

            LineComparable previousLine = diffLine.GetPrecalculatedWords();

            if (previousLine != null)
            {
                diffLine.CleanPrecalculatedWords();
                return previousLine;
            }

            return new LineComparable(diffLine.Content, mComparisionMethodType, false);
        }

        public TextBlock BaseTextBlock
        {
            get { return mBaseData; }
        }

        public TextBlock CompareTextBlock
        {
            get { return mCompareData; }
        }
    }
}
