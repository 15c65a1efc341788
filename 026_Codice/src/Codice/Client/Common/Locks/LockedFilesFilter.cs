using System;

using Codice.Client.Commands;
using Codice.Client.Commands.Matcher;

namespace Codice.Client.Common.Locks
{
    /// <summary>
    /// This class will check paths against the line separated lock rules.
    /// </summary>
    public class LockedFilesFilter
    {
        /// <summary>
        /// Each non-empty line is one rule. Removing \r first keeps CRLF input from leaving a
        /// trailing \r on every rule.
        /// </summary>
        public LockedFilesFilter(string rules)
        {
            // rules can contain \r, not sure why
            // best to remove them here just in case...
            rules = rules.Replace("\r", "");
            string[] ruleNames = rules.Split("\n".ToCharArray());

            // Rule and path matching ignore case.
            mFilter = new Filter(StringComparer.OrdinalIgnoreCase,
                StringComparison.OrdinalIgnoreCase, true);

            foreach (string rule in ruleNames)
            {
                if (string.IsNullOrEmpty(rule))
                    continue;

                mFilter.AddRule(rule);
            }
        }

        public bool IsLockable(string fullPath)
        {
            return PathMatcher.Match(
                mFilter, fullPath);
        }

        Filter mFilter;
    }
}
