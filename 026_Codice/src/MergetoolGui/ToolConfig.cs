/*
 * Reads merge tool settings by key from mergetool.conf through ConfigurationManager. Each boolean
 * reader passes its own default: false for FIPS compliance and stack trace dumping, and true for
 * syntax highlighting. The language is read without a default.
 */
namespace MergetoolGui
{
    public static class ToolConfig
    {
        public static string GetLanguage()
        {
            return Codice.Utils.ConfigurationManager.GetEntry(
                CONFIG_FILE, LANGUAGE);
        }

        public static bool IsFIPSCompliant()
        {
            return Codice.Utils.ConfigurationManager.GetBool(
                CONFIG_FILE, FIPS_COMPLIANT, DEFAULT_FIPS_COMPLIANT);
        }

        public static bool DumpStackTrace()
        {
            return Codice.Utils.ConfigurationManager.GetBool(
                CONFIG_FILE, STACKTRACE, DEFAULT_STACKTRACE);
        }

        public static bool IsSyntaxHighlightEnabled()
        {
            return Codice.Utils.ConfigurationManager.GetBool(
                CONFIG_FILE, IS_SYNTAXHIGHLIGHT_ENABLED, DEFAULT_SYNTAXHIGHLIGHT_ENABLED);
        }

        const string CONFIG_FILE = "mergetool.conf";

        const string LANGUAGE = "language";

        const string FIPS_COMPLIANT = "fipscompliant";
        const bool DEFAULT_FIPS_COMPLIANT = false;

        const string STACKTRACE = "stacktrace";
        const bool DEFAULT_STACKTRACE = false;

        /// <summary>
        /// Unlike the other lowercase keys, this key keeps its mixed-case spelling.
        /// </summary>
        const string IS_SYNTAXHIGHLIGHT_ENABLED = "IsSyntaxHighlightEnabled";
        const bool DEFAULT_SYNTAXHIGHLIGHT_ENABLED = true;
    }
}
