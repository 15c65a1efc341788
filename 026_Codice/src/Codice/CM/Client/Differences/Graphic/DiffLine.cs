/*
 * Wraps one normalized line of text for the difference calculation. Equality and hashing depend
 * only on that text. It can also hold a cached word-level LineComparable for the line.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    internal class DiffLine : IDiffLine
    {
        public string Content
        {
            get { return mContent; }
        }

        internal DiffLine(string content)
        {
            mContent = content;
        }

        /// <summary>
        /// The cache is only a slot: callers set it, read it back, or clear it to null, and it
        /// plays no part in equality.
        /// </summary>
        public void CachePrecalculatedWords(LineComparable lineByWords)
        {
            mPrecalculatedWords = lineByWords;
        }

        public LineComparable GetPrecalculatedWords()
        {
            return mPrecalculatedWords;
        }

        public void CleanPrecalculatedWords()
        {
            mPrecalculatedWords = null;
        }

        public override bool Equals(object obj)
        {
            DiffLine line = obj as DiffLine;

            if (line == null)
                return false;

            return mContent == line.Content;
        }

        public override int GetHashCode()
        {
            return mContent.GetHashCode();
        }

        string mContent;
        LineComparable mPrecalculatedWords;
    }
}
