/*
 * Picks the help link to show for a status performance threshold. Each of the three known
 * threshold names maps to a key in the Status section of performancelinks.conf, with a built-in
 * default link passed as the fallback. Any other threshold name returns an empty string.
 */
using System.Text;

using Codice.Utils;

namespace Codice.Client.Common
{
    public static class PerformanceAdviceLinks
    {
        public static string GetLinkForStatusThreshold(string threshold)
        {
            // The section is read on every call before the threshold is checked, so even an
            // unknown name costs a configuration lookup.
            ConfigurationSection section =
                ConfigurationManager.GetSection(LINKS_FILE, STATUS_SECTION);

            switch (threshold)
            {
                case STATUS_PRIVATES_THRESHOLD:
                    return section.GetString(TOO_MANY_PRIVATES, DEFAULT_TOO_MANY_PRIVATES);

                case STATUS_MOVED_THRESHOLD:
                    return section.GetString(TOO_MUCH_TIME_MOVED, DEFAULT_TOO_MUCH_TIME_MOVED);

                case STATUS_CHANGED_THRESHOLD:
                    return section.GetString(TOO_MUCH_TIME_CHANGED, DEFAULT_TOO_MUCH_TIME_CHANGED);
            }

            return string.Empty;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, since a C# string switch compares ordinally.
        /// </summary>
        const string STATUS_PRIVATES_THRESHOLD = "TooManyPrivates";
        const string STATUS_MOVED_THRESHOLD = "TooMuchTimeFindingMoved";
        const string STATUS_CHANGED_THRESHOLD = "TooMuchTimeFindingChanged";

        const string LINKS_FILE = "performancelinks.conf";

        const string STATUS_SECTION = "Status";

        const string TOO_MANY_PRIVATES = "privates_threshold";
        const string DEFAULT_TOO_MANY_PRIVATES = "https://www.vcshelp.example/download/help/statusperfhintsignoreprivates";

        const string TOO_MUCH_TIME_MOVED = "moved_threshold";
        const string DEFAULT_TOO_MUCH_TIME_MOVED = "https://www.vcshelp.example/download/help/statusperfhintsmoved";

        const string TOO_MUCH_TIME_CHANGED = "changed_threshold";
        const string DEFAULT_TOO_MUCH_TIME_CHANGED = "https://www.vcshelp.example/download/help/statusperfhintschanged";
    }
}
