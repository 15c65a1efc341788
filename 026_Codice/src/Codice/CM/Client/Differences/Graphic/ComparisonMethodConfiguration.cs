/*
 * Stores the diff comparison method as the comparisonmethod entry of mergetool.conf and reads it
 * back. It falls back to DefaultComparisonMethod when the entry is missing, empty or does not
 * parse.
 */
using Codice.Utils;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class ComparisonMethodConfiguration
    {
        const string COMPARISON_METHOD = "comparisonmethod";

        public static ComparisonMethodTypes DefaultComparisonMethod =
            ComparisonMethodTypes.IgnoreEolWhiteSpaces;
        public static ComparisonMethodTypes Load()
        {
            string entry = ConfigurationManager.GetEntry("mergetool.conf", COMPARISON_METHOD);
            if (string.IsNullOrEmpty(entry))
                return DefaultComparisonMethod;

            try
            {
                // Matching ignores case, and any exception thrown by the parse is swallowed and
                // turned into the default.
                return (ComparisonMethodTypes)System.Enum.Parse(typeof(ComparisonMethodTypes), entry, true);
            }
            catch
            {
                return DefaultComparisonMethod;
            }
        }

        public static void Save(ComparisonMethodTypes comparisonMethod)
        {
            ConfigurationManager.SetEntry("mergetool.conf", COMPARISON_METHOD,
                comparisonMethod.ToString());

            // Saves right after setting the entry, so the choice persists on its own.
            ConfigurationManager.Save("mergetool.conf");
        }
    }
}
