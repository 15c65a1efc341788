/*
 * One line of text for diffing, built from a string or from raw bytes. Bytes are decoded with the
 * given encoding or, when that is null, one char per byte. Lines compare by a cached hash of the
 * content as transformed for the line's comparison method, and that cache is cleared whenever the
 * method changes. GetRawContent turns the content back into bytes for saving, optionally with the
 * encoding preamble and an extra line ending.
 */
namespace Codice.CM.Client.Differences
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class TextLine : BaseLine, IDiffLine
    {
        public TextLine(string content)
            : this(content, ComparisonMethodTypes.NotIgnore, null)
        { }

        public TextLine(byte[] binaryContent,
            int length, ComparisonMethodTypes comparisonMethod, Encoding encoding)
            : this(GetContent(binaryContent, length, encoding),
                  comparisonMethod, encoding)
        { }

        public TextLine(string content, ComparisonMethodTypes comparisonMethod, Encoding encoding)
            : base(content, comparisonMethod)
        {
            mEncoding = encoding;
        }

        public bool IsDeleted
        {
            get
            {
                // A line counts as deleted only when it is longer than the two-character prefix
                // and starts with it; content equal to the prefix alone is not deleted.
                if (this.Content.Length > FULLY_DELETED_LINE_PREFIX.Length
                    && this.Content[0] == FULLY_DELETED_LINE_PREFIX[0]
                    && this.Content[1] == FULLY_DELETED_LINE_PREFIX[1])
                {
                    return true;
                }

                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.Content.GetHashCode();
        }

        public static bool HasEol(string line)
        {
            if (line.Length == 0)
                return false;

            char lastChar = line[line.Length - 1];
            return lastChar == '\r' || lastChar == '\n';
        }

        /// <summary>
        /// Returns the ending at the end of the string: "a\r\n" gives "\r\n", "a\n" gives "\n" and
        /// "a\r" gives "\r". Both "a" and "" give an empty string.
        /// </summary>
        public static string GetEolFromString(string line)
        {
            if (line.Length == 0)
                return string.Empty;

            char lastChar = line[line.Length - 1];
            if (lastChar == '\r')
                return "\r";
            if (lastChar != '\n')
                return string.Empty;
            return line.Length > 1 && line[line.Length - 2] == '\r' ? "\r\n" : "\n";
        }

        static string GetContent(byte[] binaryContent, int length, Encoding encoding)
        {
            if (encoding != null)
                return encoding.GetString(binaryContent, 0, length);

            return GetRawString(binaryContent, 0, length);
        }

        /// <summary>
        /// Maps each byte to the char with the same code, 0 to 255, so no two bytes end up as the
        /// same char.
        /// </summary>
        static string GetRawString(byte[] target, int start, int len)
        {
            char[] chars = new char[len];
            for (int totIt = 0; totIt < len; totIt++)
            {
                chars[totIt] = (char)target[start + totIt];
            }

            return new string(chars, 0, len);
        }

        public byte[] GetRawContent(bool includeEncodingPreamble, string forcedEol)
        {
            // The forced line ending is appended before encoding, so it is written in the line's
            // encoding; with a null encoding GetRawBytes is used instead.
            string content = mContent + forcedEol;
            return mEncoding == null ?
                GetRawBytes(content)
                : GetPreambledContent(content, includeEncodingPreamble);
        }

        public void SetComparisonMethodType(ComparisonMethodTypes comparisonMethod)
        {
            mComparisonMethod = comparisonMethod;
            mComparisonHashCode = -1;
        }

        /// <summary>
        /// Two lines are equal when their comparison hash codes match; the comparable strings
        /// themselves are not compared again.
        /// </summary>
        public override bool Equals(object obj)
        {
            TextLine diffLine = obj as TextLine;
            if (diffLine == null)
                return false;

            return GetComparisonHashCode() == diffLine.GetComparisonHashCode();
        }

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

        internal void SetEncoding(Encoding encoding)
        {
            mEncoding = encoding;
        }

        internal Encoding GetEncoding()
        {
            return mEncoding;
        }

        internal ComparisonMethodTypes GetComparisonMethod()
        {
            return mComparisonMethod;
        }

        byte[] GetPreambledContent(string content, bool includePreamble)
        {
            byte[] contentBytes = mEncoding.GetBytes(content);

            if (!includePreamble)
                return contentBytes;

            byte[] preamble = mEncoding.GetPreamble();

            if (preamble.Length == 0)
                return contentBytes;

            byte[] composedContent = new byte[contentBytes.Length + preamble.Length];

            preamble.CopyTo(composedContent, 0);
            contentBytes.CopyTo(composedContent, preamble.Length);

            return composedContent;
        }

        /// <summary>
        /// -1 marks the cache as empty. SetComparisonMethodType puts it back, so the next Equals
        /// recomputes with the new method.
        /// </summary>
        int GetComparisonHashCode()
        {
            if (mComparisonHashCode == -1)
            {
                mComparisonHashCode = CalculateComparableContent(
                    this.Content, mComparisonMethod).GetHashCode();
            }
            return mComparisonHashCode;
        }

        LineComparable mPrecalculatedWords;
        int mComparisonHashCode = -1;
        Encoding mEncoding;

        const string FULLY_DELETED_LINE_PREFIX = "\xFF\xFF";
    }
}
