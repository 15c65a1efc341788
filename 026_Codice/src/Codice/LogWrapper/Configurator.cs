/*
 * Static wrappers over NetLogger's configuration calls that return silently when the configuration
 * file does not exist, leaving logging configured as it was before the call. The private
 * constructor prevents instances, so the three methods are used only through the class name.
 */
using System.Collections.Generic;
using System.IO;

namespace Codice.LogWrapper
{
    public class Configurator
    {
        private Configurator()
        {
        }

        public static void Configure(string path)
        {
            if (!File.Exists(path))
                return;

            NetLogger.Configure(path);
        }

        public static void ConfigureAndWatch(string path)
        {
            if (!File.Exists(path))
                return;

            NetLogger.ConfigureAndWatch(path);
        }

        public static void ConfigureAndWatchWithCustomProperties(
            string path, Dictionary<string, string> customLogProperties)
        {
            if (!File.Exists(path))
                return;

            NetLogger.ConfigureAndWatchWithCustomProperties(path, customLogProperties);
        }
    }
}
