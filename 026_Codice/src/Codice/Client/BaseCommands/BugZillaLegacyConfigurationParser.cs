/*
 * Maps the legacy settings onto the generic issue tracker configuration: working mode, branch
 * prefix and attribute prefix, then three named parameters, with the base URL typed as a host and
 * the two CGI entries typed as text.
 */
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy Bugzilla settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class BugZillaLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            BugzillaExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<BugzillaExtensionConfiguration>(
                    "bugzillaextension.conf");

            // When the loader gives no settings, the caller gets null rather than a configuration
            // with empty values.
            if (config == null)
                return null;

            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix,
                LegacyConfigurationParser.Parameter("BugzillaBaseUrl", config.BugzillaBaseUrl,
                    IssueTrackerConfigurationParameterType.Host),
                LegacyConfigurationParser.Parameter("PlasticCGI", config.PlasticCGI,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("ShowBugCGI", config.ShowBugCGI,
                    IssueTrackerConfigurationParameterType.Text));
        }
    }
}
