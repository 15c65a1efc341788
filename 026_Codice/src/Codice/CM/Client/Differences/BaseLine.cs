/*
 * Holds one line's text with the comparison method it was read for, and gives subclasses static
 * helpers that turn text into its comparable form or into one byte per character.
 * CalculateComparableContent first swaps NUL characters for the FDhChar constant, then picks a
 * trimming rule by comparison method; the whitespace rule strips only the line's edges, keeping
 * inner spaces and trailing line breaks.
 */
using System;

namespace Codice.CM.Client.Differences
{
    public abstract class BaseLine
    {
        protected string mContent;
        protected ComparisonMethodTypes mComparisonMethod;

        private const char FDhChar = 'ý';
        /// <summary>
        /// Rows of characters to trim; CalculateComparableContent picks a row by the numeric value
        /// of the comparison method, so the row order must follow the enum's values.
        /// </summary>
        protected static readonly char[][] mCharsToStrip = new char[][]{
            new char[]{ '\r', '\n' },
            new char[]{ ' ', '\t' },
            new char[]{ ' ', '\t', '\r','\n' },
            new char[]{ }
        };

        protected BaseLine (
            string content,
            ComparisonMethodTypes comparisonMethod)
        {
            mContent = content;
            mComparisonMethod = comparisonMethod;
        }

        public string Content
        {
            get { return mContent; }
        }

        public override string ToString ()
        {
            return mContent;
        }

        protected static string CalculateComparableContent(
            string content, ComparisonMethodTypes comparisonMethod)
        {
            string resultContent = content.Replace('\0', FDhChar);
            switch (comparisonMethod)
            {
            case ComparisonMethodTypes.IgnoreEol:
            case ComparisonMethodTypes.IgnoreEolWhiteSpaces:
                return resultContent.Trim(mCharsToStrip[(int)comparisonMethod]);
            case ComparisonMethodTypes.IgnoreWhiteSpaces:
                return GetContentWithoutSpaces(resultContent);
            default:
                return resultContent;
            }
        }

        private static string GetContentWithoutSpaces(
            string content)
        {
            string finalTrimmedEnd = string.Empty;
            // Walks back from the end, gathering trailing CR and LF in their original order; the
            // first other character, a space included, ends the walk and cuts the text there. For
            // "  a b " followed by CR LF, the cut keeps "  a b ", the trim gives "a b", and CR LF
            // is appended back.
            for (int i = content.Length - 1; i >= 0; i--)
            {
                char letter = content[i];
                if (letter == '\r' || letter == '\n')
                {
                    finalTrimmedEnd = letter + finalTrimmedEnd;
                }
                else if (letter != '\0' && letter != FDhChar)
                {
                    content = content.Substring(0, i + 1);
                    break;
                }
            }

            // Text made only of line breaks is returned as is, so the breaks are not appended a
            // second time.
            if (content == finalTrimmedEnd)
                return content;

            return content.Trim(mCharsToStrip[1]) + finalTrimmedEnd;
        }

        protected static byte[] GetRawBytes(string source)
        {
            int cLength = source.Length;
            byte[] result = new byte[cLength];
            for (int i = 0; i < cLength; ++i)
            {
                // The cast keeps the low eight bits of each UTF-16 unit, so the result has exactly
                // one byte per character.
                result[i] = (byte)source[i];
            }
            return result;
        }
    }
}
