using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Pairs of path rule and value read from configuration files, one a line, through the given
    /// line parser. A rule is an extension (".ext" or "*.ext"), a full path (it holds a "/" or
    /// "\"), or a file name; "*" and "?" are wildcards. The first rule loaded that matches gives
    /// the value. Lines starting with "#" and lines that don't parse are skipped.
    /// </summary>
    public class PathValueMatcher
    {
        public const string NOT_MATCHED_VALUE = null;

        public PathValueMatcher(IPathValueLineParser lineParser)
        {
            mLineParser = lineParser;
        }

        public void LoadPatternsFile(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();

                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                    continue;

                RuleValuePair pair = mLineParser.ParseLine(trimmed);

                if (RuleValuePair.IsParseError(pair))
                    continue;

                mRules.Add(pair);
            }
        }

        public string MatchedValue(string fullPath, string fileName, string ext)
        {
            foreach (RuleValuePair pair in mRules)
            {
                if (Matches(pair.Rule, fullPath, fileName, ext))
                    return pair.Value;
            }

            return NOT_MATCHED_VALUE;
        }

        static bool Matches(string rule, string fullPath, string fileName, string ext)
        {
            if (rule.StartsWith("*.") && rule.IndexOfAny(WILDCARDS, 1) < 0)
                rule = rule.Substring(1);

            if (rule.StartsWith(".") && rule.IndexOfAny(WILDCARDS) < 0)
                return string.Equals(rule, ext, StringComparison.OrdinalIgnoreCase);

            if (rule.IndexOf('/') >= 0 || rule.IndexOf('\\') >= 0)
                return WildcardMatch(rule.Replace('\\', '/'), fullPath.Replace('\\', '/'));

            return WildcardMatch(rule, fileName);
        }

        static bool WildcardMatch(string rule, string value)
        {
            if (value == null)
                return false;

            string pattern = "^" + Regex.Escape(rule).Replace("\\*", ".*").Replace("\\?", ".") + "$";

            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase);
        }

        static readonly char[] WILDCARDS = new char[] { '*', '?' };

        readonly IPathValueLineParser mLineParser;
        readonly List<RuleValuePair> mRules = new List<RuleValuePair>();
    }
}
