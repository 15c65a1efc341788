/*
 * Turns the legacy codeBeamer settings into an issue tracker configuration. The file is loaded as
 * a CodeBeamerExtensionConfiguration, and then its working mode, its branch and attribute prefixes
 * and five named parameters go to the shared legacy parser.
 */
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy codeBeamer settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class CodeBeamerLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            CodeBeamerExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<CodeBeamerExtensionConfiguration>(
                    "codebeamerextension.conf");

            // When loading gives no configuration, null is passed on, so callers must check for
            // it.
            if (config == null)
                return null;

            // Each parameter is tagged with a type: HttpUrl is the only host, RestUrl and
            // BrowserUrl are plain text, and the credentials get the user and password types.
            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix,
                LegacyConfigurationParser.Parameter("HttpUrl", config.HttpUrl,
                    IssueTrackerConfigurationParameterType.Host),
                LegacyConfigurationParser.Parameter("RestUrl", config.RestUrl,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("BrowserUrl", config.BrowserUrl,
                    IssueTrackerConfigurationParameterType.Text),
                LegacyConfigurationParser.Parameter("User", config.User,
                    IssueTrackerConfigurationParameterType.User),
                LegacyConfigurationParser.Parameter("Password", config.Password,
                    IssueTrackerConfigurationParameterType.Password));
        }
    }
}
