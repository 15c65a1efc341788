/*
 * Adapts an IDiffContent to the IDiffComparable contract used by the difference calculation. Each
 * requested line becomes a DiffLine whose text is normalized by the chosen comparison method, so
 * lines that differ only in ignored whitespace or line endings compare equal. DiffLines are built
 * on demand and cached by line index.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffComparableContent : IDiffComparable
    {
        public DiffComparableContent(IDiffContent content, ComparisonMethodTypes comparisonMethod)
        {
            mContent = content;
            mComparisonMethod = comparisonMethod;
        }

        public string GetTextRange(int initialLine, int endLine)
        {
            return mContent.GetTextRange(initialLine, endLine);
        }

        internal int GetTrimmedWhiteSpacesCount(int line)
        {
            // Leading whitespace is removed only by the two whitespace-ignoring modes, so in every
            // other mode no column shift is reported; for "  foo" the result is 2.
            if (mComparisonMethod != ComparisonMethodTypes.IgnoreWhiteSpaces &&
                mComparisonMethod != ComparisonMethodTypes.IgnoreEolWhiteSpaces)
                return 0;

            return mContent.GetLineText(line).Length
                 - mContent.GetLineText(line).TrimStart().Length;
        }

        int IDiffComparable.NumElements
        {
            get { return mContent.NumLines; }
        }

        bool IDiffComparable.Equals(IDiffComparable file)
        {
            // Two instances count as equal only when both are DiffComparableContent with identical
            // full text; their comparison methods are not considered.
            if (this == file)
                return true;

            DiffComparableContent compareFile = file as DiffComparableContent;
            if (compareFile == null)
                return false;

            return mContent.Text == compareFile.mContent.Text;
        }

        object IDiffComparable.GetElement(int index)
        {
            // The lock makes concurrent callers share one DiffLine per index. Entries stay for the
            // object's lifetime, so a line keeps the text it had when it was first requested.
            lock (mDiffLines)
            {
                DiffLine line;

                if (mDiffLines.TryGetValue(index, out line))
                    return line;

                line = new DiffLine(GetComparableContent(index));
                mDiffLines.Add(index, line);
                return line;
            }
        }

        string GetComparableContent(int line)
        {
            // With DiffContent and a line "  a " ending in \r\n, IgnoreEol gives "  a ",
            // IgnoreWhiteSpaces gives "a\r\n", IgnoreEolWhiteSpaces gives "a", and any other
            // method keeps "  a \r\n".
            switch (mComparisonMethod)
            {
                case ComparisonMethodTypes.IgnoreEol:
                    return mContent.GetLineText(line);
                case ComparisonMethodTypes.IgnoreWhiteSpaces:
                    return mContent.GetLineText(line).Trim() + mContent.GetLineTerminator(line);
                case ComparisonMethodTypes.IgnoreEolWhiteSpaces:
                    return mContent.GetLineText(line).Trim();
                default:
                    return mContent.GetLineTextIncludingLineTerminator(line);
            }
        }

        ComparisonMethodTypes mComparisonMethod;

        Dictionary<int, DiffLine> mDiffLines = new Dictionary<int, DiffLine>();
        IDiffContent mContent;
    }
}
