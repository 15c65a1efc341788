/*
 * Reads a filter file line by line, drops blank lines and lines starting with '#', and adds each
 * remaining pattern to a Filter after normalizing it. A missing file leaves the filter untouched.
 * An exception while reading returns only the lines read before it, so a partly read file still
 * contributes its earlier rules.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.Matcher;

namespace Codice.Client.Commands
{
    public static class FilterReader
    {
        public static void LoadMatchPatterns(Filter filter, string file)
        {
            if (!File.Exists(file))
                return;

            List<string> rulePaths = ReadPatternLines(file);

            foreach (string entry in rulePaths)
                filter.AddRule(NormalizeRulePath(entry));
        }

        public static List<string> ReadPatternLines(string file)
        {
            List<string> result = new List<string>();

            if (!File.Exists(file))
                return result;

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();

                        // Trimming first means indented comment lines are skipped too, and the
                        // empty check runs before line[0] so an empty line is never indexed.
                        if ((line == string.Empty) || (line[0] == '#'))
                            continue;

                        result.Add(line);
                    }

                    return result;
                }
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// Removes a leading '!' before the rewrites and puts it back afterwards:
        /// "!$workspace\bin\obj" becomes "!/bin/obj". "$workspace" is removed only when it opens
        /// the rule.
        /// </summary>
        static string NormalizeRulePath(string entry)
        {
            string result = entry;

            if (IsAnExceptionRule(result))
                result = result.Substring(1);

            if (result.StartsWith("$workspace"))
            {
                result = result.Substring("$workspace".Length);
            }

            result = result.Replace("\\", "/");

            return IsAnExceptionRule(entry) ? "!" + result : result;
        }

        /// <summary>
        /// Indexing entry[0] relies on ReadPatternLines having dropped empty lines.
        /// </summary>
        static bool IsAnExceptionRule(string entry)
        {
            return entry[0] == '!';
        }
    }
}
