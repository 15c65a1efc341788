/*
 * Loads mantisextension.conf through LegacyConfigurationParser.LoadLocalConfig. Its working mode,
 * branch prefix and attribute prefix, plus four Mantis settings as named parameters, go to
 * LegacyConfigurationParser.ToConfiguration.
 */
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy Mantis settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class MantisLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            MantisExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<MantisExtensionConfiguration>(
                    "mantisextension.conf");

            if (config == null)
                return null;

            // MantisBaseUrl is typed as a host, while PlasticPHP, ShowBugPHP and Encoding are
            // typed as plain text. The values are passed as read from the file.
            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix,
                LegacyConfigurationParser.Parameter("MantisBaseUrl", config.MantisBaseUrl,
                    IssueTrackerConfigurationParameterType.Host),
                LegacyConfigurationParser.Parameter("PlasticPHP", config.PlasticPHP,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("ShowBugPHP", config.ShowBugPHP,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("Encoding", config.Encoding,
                    IssueTrackerConfigurationParameterType.Text));
        }
    }
}
