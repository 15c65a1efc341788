/*
 * Turns one text rule into entries of a Rules object, choosing the simplest kind of match that
 * fits it. ExtractRule tries the forms in a fixed order: a ^...$ regex, a match-everything form
 * and an extension form. After a lone leading or trailing '*' is widened to '**', it tries
 * contains, starts-with and ends-with forms, and finally a plain match. Each Extract step returns
 * true once it has added rules, and that ends the chain. PathValidator decides whether the text
 * left after removing wildcards is literal; when it is not, the rule falls back to regexes built
 * by PatternGenerator.
 */
using System.Text.RegularExpressions;

namespace Codice.Client.Commands.Matcher
{
    internal class RuleExtractor
    {
        const char DIR_SEPARATOR = '/';
        
        PathValidator mPathValidator;
        /// <summary>
        /// Applies only to regex rules; every other bucket compares with the comparer given to
        /// Rules.
        /// </summary>
        bool mbMatchIgnoringCase;

        internal RuleExtractor(bool matchIgnoringCase)
        {
            mPathValidator = new PathValidator();
            mbMatchIgnoringCase = matchIgnoringCase;
        }

        /// <summary>
        /// The rule must be non-empty, because the expand steps index its first character. Contains
        /// is tried before starts-with and ends-with because a "**x**" rule both begins and ends
        /// with "**" and would otherwise be taken by either of them.
        /// </summary>
        internal void ExtractRule(string rule, Rules rules)
        {
            if (IsRegularExpressionPatternRule(rule))
            {
                AddRuleAsRegexPatternRule(rule, mbMatchIgnoringCase, rules);
            }
            else if (IsEverythingRule(rule))
            {
                AddEverythingRule(rules);
            }
            else
            {
                if (ExtractExtensionRule(rule, mPathValidator, rules))
                    return;

                // Widens "*foo" to "**foo" and "foo*" to "foo**", so "*foo*" becomes "**foo**" and
                // is then handled as a contains rule.
                rule = ExpandLeadingAsterisk(rule);
                rule = ExpandTrailingAsterisk(rule);

                if (ExtractContainsRule(rule, mPathValidator, mbMatchIgnoringCase, rules))
                    return;

                if (ExtractStartsWithRule(rule, mPathValidator, mbMatchIgnoringCase, rules))
                    return;

                if (ExtractEndsWithRule(rule, mPathValidator, mbMatchIgnoringCase, rules))
                    return;

                ExtractMatchRule(rule, mPathValidator, mbMatchIgnoringCase, rules);
            }
        }

        /// <summary>
        /// A rule wrapped in ^ and $ is used as a regular expression exactly as written, with no
        /// wildcard translation.
        /// </summary>
        static bool IsRegularExpressionPatternRule(string rule)
        {
            return rule.Length >= 2 && rule[0] == '^' && rule[rule.Length-1] == '$';
        }

        static void AddRuleAsRegexPatternRule(
            string pattern,
            bool bMacthIgnoringCase,
            Rules rules)
        {
            Regex exp = new Regex(pattern, bMacthIgnoringCase ? RegexOptions.IgnoreCase : RegexOptions.None);

            rules.AddRegexRule(exp);
        }

        static bool IsEverythingRule(string rule)
        {
            switch(rule.Length)
            {
                case 1:
                    return rule[0] == '*' || rule[0] == '/';
                case 2:
                    if (rule[0] == '*') return rule[1] == '*' || rule[1] == '/';
                    return rule[0] == '/' && rule[1] == '*';
                case 3:
                    if (rule[0] == '/') return rule[1] == '*' && rule[2] == '*';
                    if (rule[0] != '*') return false;
                    if (rule[1] == '*') return rule[2] == '/';
                    return rule[1] == '/' && rule[2] == '*';
                case 5:
                    return rule[0] == '*' && rule[1] == '*' && rule[2] == '/' && rule[3] == '*' && rule[4] == '*';
                default:
                    return false;
            }
        }

        static void AddEverythingRule(Rules rules)
        {
            rules.AddEverythingRule();
        }

        static bool ExtractExtensionRule(
            string rule,
            PathValidator pathValidator,
            Rules rules)
        {
            if (rule.Length == 1)
                return false;

            if (rule.Length < 3 || rule[0] != '*')
                return false;

            if (rule[1] == '.')
                return ExtractExtensionRule(rule, 1, pathValidator, rules);

            if (rule.Length < 4 || rule[1] != '*')
                return false;

            if (rule[2] == '.')
                return ExtractExtensionRule(rule, 2, pathValidator, rules);

            if (rule.Length < 6 || rule[2] != '/' || rule[3] != '*' || rule[4] != '.')
                return false;

            return ExtractExtensionRule(rule, 4, pathValidator, rules);
        }

        /// <summary>
        /// The text after the dot must pass IsValidExtension, so "*.tar.gz" or "*.c*" fall through
        /// to the later forms. The stored key keeps the dot, which matches what Path.GetExtension
        /// returns when paths are matched.
        /// </summary>
        static bool ExtractExtensionRule(
            string rule,
            int extensionStart,
            PathValidator pathValidator,
            Rules rules)
        {
            if (!pathValidator.IsValidExtension(rule, extensionStart + 1))
                return false;

            if (extensionStart == 0)
            {
                rules.AddExtensionRule(rule);
                return true;
            }

            rules.AddExtensionRule(rule.Substring(extensionStart));
            return true;
        }

        static string ExpandLeadingAsterisk(string rule)
        {
            if (rule.Length == 1 || rule[0] != '*' || rule[1] == '*')
                return rule;

            return '*' + rule;
        }

        static string ExpandTrailingAsterisk(string rule)
        {
            if (rule.Length == 1 || rule[rule.Length - 1] != '*' || rule[rule.Length - 2] == '*') 
                return rule;

            return rule + '*';
        }

        static bool ExtractContainsRule(
            string rule,
            PathValidator pathValidator,
            bool bMatchIgnoringCase,
            Rules rules)
        {
            if (rule.Length < 5)
                return false;

            if (rule[0] != '*' || rule[1] != '*' || 
                rule[rule.Length-2] != '*' || rule[rule.Length-1] != '*')
            {
                return false;
            }

            if (rule.Length > 6 && rule[2] == '/' && rule[rule.Length - 3] == '/' &&
                pathValidator.IsValidName(rule, 3, rule.Length - 6))
            {
                rules.AddDirectoryContentByNameRule(rule.Substring(3, rule.Length - 6));
                return true;
            }
            
            if (pathValidator.IsValidPath(rule, 2, rule.Length - 4))
            {
                rules.AddContainsRule(rule.Substring(2, rule.Length - 4));
                return true;
            }

            if (rule.Length > 6 && 
                rule[2] == '/' && rule[3] == '*' &&
                pathValidator.IsValidPath(rule, 4, rule.Length - 6))
            {
                rules.AddContainsRule(rule.Substring(4, rule.Length - 6));
                return true;
            }
            
            AddRuleAsRegexPatternRule(
                PatternGenerator.GetPatternFromWildCardPath(rule),
                bMatchIgnoringCase,
                rules);

            return true;
        }

        static bool ExtractStartsWithRule(
            string rule,
            PathValidator pathValidator,
            bool bMatchIgnoringCase,
            Rules rules)
        {
            if (rule.Length < 3 || rule[rule.Length-1] != '*' || rule[rule.Length-2] != '*')
                return false;

            if (!pathValidator.IsValidPath(rule, 0, rule.Length - 2))
            {
                int iLastForwardSlash = rule.IndexOf(DIR_SEPARATOR, 0, rule.Length - 3);

                if (iLastForwardSlash == -1 && rule.IndexOf("**", 0, rule.Length - 2) == -1)
                {
                    rule = "**" + DIR_SEPARATOR + rule;
                }

                AddRuleAsRegexPatternRule(
                    PatternGenerator.GetPatternFromWildCardPath(rule), 
                    bMatchIgnoringCase, 
                    rules);

                return true;
            }

            if (rule[rule.Length-3] == DIR_SEPARATOR && pathValidator.IsValidName(rule, 0, rule.Length-3))
            {
                rules.AddDirectoryContentByNameRule(rule.Substring(0, rule.Length-3));
                return true;
            }

            if (pathValidator.IsValidName(rule, 0, rule.Length - 2))
            {
                rules.AddContainsRule(DIR_SEPARATOR + rule.Substring(0, rule.Length-2));
                return true;
            }

            rules.AddStartsWithRule(rule.Substring(0, rule.Length-2));
            return true;
        }

        static bool ExtractEndsWithRule(
            string rule,
            PathValidator pathValidator,
            bool bMatchIgnoringCase,
            Rules rules)
        {
            if (rule.Length < 3 || rule[0] != '*' || rule[1] != '*')
                return false;

            string name;

            // **/name
            if (rule.Length > 4 && rule[2] == DIR_SEPARATOR && pathValidator.IsValidName(rule, 3))
            {
                name = rule.Substring(3);

                rules.AddNameRule(name);
                rules.AddDirectoryContentByNameRule(name);
                return true;
            }

            // **/name/
            if (rule.Length > 5 && rule[2] == DIR_SEPARATOR && rule[rule.Length-1] == DIR_SEPARATOR && pathValidator.IsValidName(rule, 3, rule.Length-4))
            {
                name = rule.Substring(3, rule.Length-4);

                rules.AddDirectoryContentByNameRule(name);
                return true;
            }

            if (pathValidator.IsValidPath(rule, 2))
            {
                AddEndsWithPathRule(rule.Substring(2), rules);
                return true;
            }

            if (rule.Length > 5 && rule[2] == DIR_SEPARATOR && rule[3] == '*' && pathValidator.IsValidPath(rule, 4))
            {
                AddEndsWithPathRule(rule.Substring(4), rules);
                return true;
            }

            AddRuleAsRegexPatternRule(
                PatternGenerator.GetPatternFromWildCardPath(rule),
                bMatchIgnoringCase,
                rules);

            AddRuleAsRegexPatternRule(
                PatternGenerator.GetPatternFromWildCardPath(rule + DIR_SEPARATOR + "**"),
                bMatchIgnoringCase,
                rules);

            return true;
        }

        /// <summary>
        /// Splits a literal path tail into rules for the path itself and for what lies under it.
        /// "a/b" adds the contains fragment "/a/b/" for descendants and the ends-with rule "a/b"
        /// for the path itself. A tail already ending in '/', such as "a/b/", adds only "/a/b/". A
        /// leading '/' is added only when missing, so "/a/b" gives "/a/b/".
        /// </summary>
        static void AddEndsWithPathRule(string cleanEndWithPathRule, Rules rules)
        {
            if (cleanEndWithPathRule[cleanEndWithPathRule.Length - 1] == DIR_SEPARATOR)
            {
                rules.AddContainsRule(cleanEndWithPathRule[0] == DIR_SEPARATOR ?
                    cleanEndWithPathRule : DIR_SEPARATOR + cleanEndWithPathRule);

                return;
            }

            rules.AddContainsRule(cleanEndWithPathRule[0] == DIR_SEPARATOR ?
                cleanEndWithPathRule + DIR_SEPARATOR : DIR_SEPARATOR + cleanEndWithPathRule + DIR_SEPARATOR);

            rules.AddEndsWithRule(cleanEndWithPathRule);
        }

        static void ExtractMatchRule(
            string rule,
            PathValidator pathValidator,
            bool bMatchIgnoringCase,
            Rules rules)
        {
            if (!pathValidator.IsValidPath(rule, 0))
            {
                if (rule.IndexOf(DIR_SEPARATOR) == -1 && rule.IndexOf("**") == -1)
                {
                    rule = "**" + DIR_SEPARATOR + rule;
                }

                AddRuleAsRegexPatternRule(
                    PatternGenerator.GetPatternFromWildCardPath(rule),
                    bMatchIgnoringCase,
                    rules);

                AddRuleAsRegexPatternRule(
                    PatternGenerator.GetPatternFromWildCardPath(rule + DIR_SEPARATOR + "**"),
                    bMatchIgnoringCase,
                    rules);

                return;
            }

            if (pathValidator.IsValidName(rule, 0))
            {
                rules.AddDirectoryContentByNameRule(rule);
                rules.AddNameRule(rule);
                return;
            }

            if (rule[rule.Length-1] == DIR_SEPARATOR)
            {
                if (pathValidator.IsValidName(rule, 0, rule.Length - 1))
                {
                    rules.AddDirectoryContentByNameRule(rule.Substring(0, rule.Length-1));
                }
                else rules.AddStartsWithRule(rule);

                return;
            }

            rules.AddStartsWithRule(rule + DIR_SEPARATOR);
            rules.AddFullPathRule(rule);
        }
    }
}
