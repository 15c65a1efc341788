/*
 * Reads the legacy FogBugz extension settings and turns them into the generic issue tracker
 * configuration. Working mode and the branch and attribute prefixes carry over directly. Every
 * other setting becomes a named parameter with a type.
 */
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy FogBugz settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class FogBugZLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            FogBugZExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<FogBugZExtensionConfiguration>(
                    "fogbugzextension.conf");

            if (config == null)
                return null;

            // The names given here become the parameter keys. EnableCheckinLog is a bool stored as
            // its ToString text, "True" or "False". The password is typed Password, separate from
            // the plain text values.
            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix,
                LegacyConfigurationParser.Parameter("HttpUrl", config.HttpUrl,
                    IssueTrackerConfigurationParameterType.Host),
                LegacyConfigurationParser.Parameter("ApiUrl", config.ApiUrl,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("TaskUrl", config.TaskUrl,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("User", config.User,
                    IssueTrackerConfigurationParameterType.User),
                LegacyConfigurationParser.Parameter("Password", config.Password,
                    IssueTrackerConfigurationParameterType.Password),
                LegacyConfigurationParser.Parameter("EnableCheckinLog", config.EnableCheckinLog.ToString(),
                    IssueTrackerConfigurationParameterType.Boolean));
        }
    }
}
