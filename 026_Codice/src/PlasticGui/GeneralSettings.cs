/*
 * Reads and writes the theme key of the General section in a given configuration file. Saving sets
 * the value on the section and then calls ConfigurationManager.Save for that same file.
 */
using Codice.Utils;

namespace PlasticGui
{
    public static class GeneralSettings
    {
        const string SECTION_NAME = "General";
        const string THEME = "theme";

        public static string GetColorTheme(string configFile)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, SECTION_NAME);

            return section.GetString(THEME);
        }

        public static void SaveColorTheme(string configFile, string theme)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, SECTION_NAME);

            section.SetString(THEME, theme);

            ConfigurationManager.Save(configFile);
        }
    }
}
