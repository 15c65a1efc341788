/*
 * Splits one config line into a rule and a value. A parse failure leaves the fields null, which
 * IsParseError detects along with empty strings.
 */
using System;

namespace Codice.Client.BaseCommands
{
    public class RuleValuePair
    {
        public string Rule = null;
        public string Value = null;

        internal static bool IsParseError(RuleValuePair pair)
        {
            return string.IsNullOrEmpty(pair.Rule) || string.IsNullOrEmpty(pair.Value);
        }
    }

    public class PathValueColonLineParser : IPathValueLineParser
    {
        public RuleValuePair ParseLine(string line)
        {
            RuleValuePair res = new RuleValuePair();

            string[] lineParts = line.Split(':');
            // Zero or several colons fail the parse: "*.txt : bin" gives rule "*.txt" and value
            // "bin", but "a:b:c" is rejected.
            if (lineParts.Length != 2)
                return res;

            res.Rule = lineParts[0].Trim();
            res.Value = lineParts[1].Trim();
            return res;
        }
    }

    public class PathValueSpaceLineParser : IPathValueLineParser
    {
        public RuleValuePair ParseLine(string line)
        {
            RuleValuePair res = new RuleValuePair();

            line = line.Trim();

            // The rule is the text after the last space and the value is everything before it: "my
            // value *.txt" gives value "my value" and rule "*.txt". A line with no inner space
            // fails.
            int lastSpaceIdx = line.LastIndexOf(' ');
            if (lastSpaceIdx < 0)
                return res;

            res.Value = line.Substring(0, lastSpaceIdx).Trim();
            res.Rule = line.Substring(lastSpaceIdx).Trim();

            return res;
        }
    }
}
