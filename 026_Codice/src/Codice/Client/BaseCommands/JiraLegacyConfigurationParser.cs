using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy Jira settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class JiraLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            JiraExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<JiraExtensionConfiguration>(
                    "jiraextension.conf");

            if (config == null)
                return null;

            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix);
        }
    }
}
