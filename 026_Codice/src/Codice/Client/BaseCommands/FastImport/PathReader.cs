/*
 * Extracts file paths from fast-import command arguments. A line is split into two arguments,
 * where the first may be double-quoted and contain spaces. Each argument is then trimmed, or, when
 * quoted, unquoted with \" escapes restored and octal \NNN byte escapes decoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Codice.Client.BaseCommands.FastImport
{
    public class PathReader
    {
        public static List<string> GetCleanPaths(string line)
        {
            List<string> paths = new List<string>();

            paths = SplitArguments(line);

            // SplitArguments returns exactly two entries, so both indexes exist.
            paths[0] = GetCleanPath(paths[0]);
            paths[1] = GetCleanPath(paths[1]);

            return paths;
        }

        public static string GetCleanPath(string path)
        {
            int openQuote = NextValidQuotePosition(path, 0);

            if (openQuote == -1)
            {
                // Unquoted paths are only trimmed and get no escape decoding.
                return path.Trim();
            }

            int closeQuote = NextValidQuotePosition(path, openQuote + 1);
            // Without a closing quote the path runs to the end of the string.
            if (closeQuote == -1)
                closeQuote = path.Length;

            string cleanPath = path.Substring(openQuote + 1, closeQuote - openQuote - 1);

            // Escaped quotes are restored before the octal decoding step, which only handles \NNN
            // sequences.
            cleanPath = cleanPath.Replace("\\\"", "\"");
            cleanPath = GetUtfCharacterPath(cleanPath);

            return cleanPath;
        }

        public static string GetUtfCharacterPath(string path)
        {
            // Code page 28591 (Latin-1) maps characters 0 to 255 one-to-one onto single bytes, so
            // each \NNN escape becomes exactly one raw byte. The bytes are then read as UTF-8,
            // e.g. "\303\251" becomes bytes C3 A9, which decode to "é".
            Encoding latin1 = Encoding.GetEncoding(28591);

            string latin1String = Regex.Replace(path,
                @"\\(?<num>[0-7]{3})",
                m =>
                {
                    string number = m.Groups["num"].ToString();
                    return char.ConvertFromUtf32(Convert.ToInt32(number, 8));
                });

            byte[] bytesToConvert = latin1.GetBytes(latin1String);

            return Encoding.UTF8.GetString(bytesToConvert);
        }

        static List<string> SplitArguments(string line)
        {
            int splitPosition = GetSplitPosition(line);

            List<string> result = new List<string>();
            string arg = line.Substring(0, splitPosition);

            result.Add(arg);

            arg = line.Substring(splitPosition + 1);
            result.Add(arg);

            return result;
        }

        static int GetSplitPosition(string line)
        {
            // When the line starts with an unescaped quote, the split position is just after the
            // closing quote, e.g. "\"a b\" c" has its closing quote at index 4 and splits at 5
            // into "\"a b\"" and " c". Otherwise the line splits at the first space. A line with
            // no space gives -1, and SplitArguments then throws ArgumentOutOfRangeException.
            int openQuote = NextValidQuotePosition(line, 0);

            int splitPosition = 0;

            if (openQuote == -1 || openQuote != 0)
            {
                splitPosition = line.IndexOf(SPACE);
                return splitPosition;
            }

            splitPosition = NextValidQuotePosition(line, 1) + 1;

            return splitPosition;
        }

        static int NextValidQuotePosition(string line, int startPos)
        {
            // Returns the index of the next quote not preceded by a backslash, or -1. A quote at
            // index 0 is accepted because there is no preceding character.
            int result = startPos;

            do
            {
                result = line.IndexOf(DOUBLE_QUOTE, result);

                // IndexOf returning -1 also ends the loop here, because -1 <= 0.
                if (result <= 0 || line[result - 1] != BACK_SLASH)
                    return result;

                // The quote was escaped, so the search resumes after it.
                ++result;
            } while (result < line.Length);

            return -1;
        }

        const string SPACE = " ";
        const char DOUBLE_QUOTE = '"';
        const char BACK_SLASH = '\\';
    }
}
