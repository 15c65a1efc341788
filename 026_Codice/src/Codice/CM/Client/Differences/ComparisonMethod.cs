/*
 * Turns a comparison method name into a ComparisonMethodTypes value. It accepts the enum member
 * names in any letter case, plus two sets of fixed lowercase aliases. Input that matches neither
 * yields NotIgnore together with a false result, so callers can tell a real NotIgnore from a
 * fallback.
 */
namespace Codice.CM.Client.Differences
{
    public static class ComparisonMethod
    {
        public static bool TryGetTypeFromString(string comparisonMethod, out ComparisonMethodTypes comparisonType)
        {
            // Null and empty strings skip parsing entirely, since Enum.Parse would throw for them.
            if (comparisonMethod == null || comparisonMethod == string.Empty)
            {
                comparisonType = ComparisonMethodTypes.NotIgnore;
                return false;
            }

            // Enum.Parse with ignoreCase true matches member names such as "IGNOREEOL". It throws
            // for unknown text, and the empty catch lets the alias table below have a turn.
            try
            {
                comparisonType = (ComparisonMethodTypes)System.Enum.Parse(
                       typeof(ComparisonMethodTypes), comparisonMethod, true);
                return true;
            }
            catch { }

            // Lowercasing makes the aliases case-insensitive too, so "EOL&Whitespaces" reaches the
            // "eol&whitespaces" case and gives IgnoreEolWhiteSpaces. Each new alias shares its
            // case with the older spelling that means the same thing.
            comparisonMethod = comparisonMethod.ToLower();
            switch (comparisonMethod)
            {
                case COMPARISON_RECOGNIZE_ALL:
                case OLD_COMPARISON_IGNORE_NONE:
                    comparisonType = ComparisonMethodTypes.NotIgnore;
                    return true;
                case COMPARISON_IGNORE_EOL:
                case OLD_COMPARISON_IGNORE_EOL:
                    comparisonType = ComparisonMethodTypes.IgnoreEol;
                    return true;
                case COMPARISON_IGNORE_WHITESPACES:
                case OLD_COMPARISON_IGNORE_WHITESPACES:
                    comparisonType = ComparisonMethodTypes.IgnoreWhiteSpaces;
                    return true;
                case COMPARISON_IGNORE_EOLWHITESPACES:
                case OLD_COMPARISON_IGNORE_EOLWHITESPACES:
                    comparisonType = ComparisonMethodTypes.IgnoreEolWhiteSpaces;
                    return true;
            }

            // Names found neither as enum members nor as aliases end here.
            comparisonType = ComparisonMethodTypes.NotIgnore;
            return false;
        }

        //flags (kept for backward compatibility, do not remove)
        const string OLD_COMPARISON_IGNORE_NONE = "none";
        const string OLD_COMPARISON_IGNORE_EOL = "eol";
        const string OLD_COMPARISON_IGNORE_WHITESPACES = "whitespaces";
        const string OLD_COMPARISON_IGNORE_EOLWHITESPACES = "eol&whitespaces";

        // New ComparisonMethodTypes parameters
        const string COMPARISON_RECOGNIZE_ALL = "recognizeall";
        const string COMPARISON_IGNORE_EOL = "ignoreeol";
        const string COMPARISON_IGNORE_WHITESPACES = "ignorewhitespaces";
        const string COMPARISON_IGNORE_EOLWHITESPACES = "ignoreeolandwhitespaces";
}/* end of ComparisonMethod */
}
