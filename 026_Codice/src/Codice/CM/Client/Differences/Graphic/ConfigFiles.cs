/*
 * Names of the merge tool configuration file and of its colors file, kept as constants.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public static class ConfigFiles
    {
        public const string MERGETOOL_CONFIG_FILE = "mergetool.conf";
        public const string MERGETOOL_COLORS_CONFIG_FILE = "mergetoolcolors.conf";
    }
}
