using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads the legacy Trac settings file, named after the extension assembly, into a
    /// configuration; null when there is none.
    /// </summary>
    internal static class TracLegacyConfigurationParser
    {
        internal static IssueTrackerConfiguration GetLegacyConfiguration()
        {
            TracExtensionConfiguration config =
                LegacyConfigurationParser.LoadLocalConfig<TracExtensionConfiguration>(
                    "tracextension.conf");

            if (config == null)
                return null;

            return LegacyConfigurationParser.ToConfiguration(
                config.WorkingMode, config.BranchPrefix, config.AttributePrefix);
        }
    }
}
