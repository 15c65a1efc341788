/*
 * Holds a static, settable color configuration file name that starts as mergetoolcolors.conf.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public static class ColorConfigurationConfigFile
    {
        public static string Current
        {
            get { return mConfigFile; }
            set { mConfigFile = value; }
        }

        static string mConfigFile = "mergetoolcolors.conf";
    }
}
