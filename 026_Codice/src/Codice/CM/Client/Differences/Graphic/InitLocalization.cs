/*
 * Picks the UI language from ToolConfig and applies it to the differences, mergetool and xdiff
 * localizations. If reading the language throws, an empty string is used instead, and that empty
 * string is still applied and returned.
 */
using MergetoolGui;
using XDiffGui;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class InitLocalization
    {
        public static string Init()
        {
            string language = null;

            try
            {
                language = ToolConfig.GetLanguage();
            }
            catch
            {
                language = string.Empty;
            }

            InitWithLanguage(language);

            return language;
        }

        public static void InitWithLanguage(string language)
        {
            DifferencesLocalization.SetLanguage(language);
            MergetoolLocalization.SetLanguage(language);
            XDiffLocalization.SetLanguage(language);
        }
    }
}
