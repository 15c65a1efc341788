/*
 * Reads and writes the source, base and destination colors as integer entries under fixed keys in
 * a named configuration file, through ConfigurationManager. Each getter funnels into GetColor with
 * its key and a caller-supplied fallback; each setter funnels into SetColor, which writes the
 * entry and saves at once.
 */
using Codice.Utils;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class ColorConfigurationStorer
    {
        public static ArgbColor GetSourceColor(
            string configFile,
            ArgbColor defaultSourceColor)
        {
            return GetColor(configFile, SOURCE_COLOR_KEY, defaultSourceColor);
        }

        public static ArgbColor GetBaseColor(
            string configFile,
            ArgbColor defaultBaseColor)
        {
            return GetColor(configFile, BASE_COLOR_KEY, defaultBaseColor);
        }

        public static ArgbColor GetDestinationColor(
            string configFile,
            ArgbColor defaultDestinationColor)
        {
            return GetColor(configFile, DESTINATION_COLOR_KEY, defaultDestinationColor);
        }

        /// <summary>
        /// Setters store the int as decimal text, which GetColor later reads back as an int and
        /// passes to ArgbColor.GetColor.
        /// </summary>
        public static void SetSourceColor(int color, string configFile)
        {
            SetColor(SOURCE_COLOR_KEY, color, configFile);
        }

        public static void SetBaseColor(int color, string configFile)
        {
            SetColor(BASE_COLOR_KEY, color, configFile);
        }

        public static void SetDestinationColor(int color, string configFile)
        {
            SetColor(DESTINATION_COLOR_KEY, color, configFile);
        }

        static void SetColor(string key, int val, string configFile)
        {
            ConfigurationManager.SetEntry(
                configFile, key, val.ToString());

            // Because the file is saved after every entry, each setter persists on its own;
            // setting all three colors writes the file three times.
            ConfigurationManager.Save(configFile);
        }

        static ArgbColor GetColor(
            string configFile, string key, ArgbColor defaultValue)
        {
            int value = ConfigurationManager.GetInt(configFile, key);
            // int.MinValue is taken to mean that no entry is stored, so the caller's default is
            // returned instead.
            if (value == int.MinValue)
                return defaultValue;

            return ArgbColor.GetColor(value);
        }

        static string SOURCE_COLOR_KEY = "SourceColor";
        static string BASE_COLOR_KEY = "BaseColor";
        static string DESTINATION_COLOR_KEY = "DestinationColor";
    }
}
