/*
 * Passes the given configuration file straight to log4net's XML configurator.
 */
using System.IO;

namespace Codice.LogWrapper
{
    public class XmlConfigurator
    {
        public static void Configure(FileInfo configFile)
        {
            log4net.Config.XmlConfigurator.Configure(configFile);
        }
    }
}
