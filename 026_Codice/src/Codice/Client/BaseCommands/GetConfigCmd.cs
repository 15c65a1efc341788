/*
 * Console command that prints one client configuration value, chosen by a single key argument. It
 * accepts no options and exactly one positional argument; anything else, or an unknown key, prints
 * the usage and returns 1. Issue-tracker values come from the extension configured for the current
 * workspace. They fall back to None when there is no workspace or no extension.
 */
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class GetConfigCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETCONFIG");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETCONFIG");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETCONFIG");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string option = cla.ReadArgument();

            // The second ReadArgument call rejects any extra positional argument after the key.
            if (option == null || cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string configValue;
            switch (option)
            {
                case "setfileasreadonly":
                    configValue = ClientConfig.Get().GetClientConfigData().SetFilesAsReadOnly;
                    break;
                case "location":
                    configValue = ClientConfig.Get().GetClientConfigFullPath();
                    break;
                // Each of the two extension keys looks up the issue tracker for the current
                // workspace on its own.
                case "extensionworkingmode":
                    configValue = GetExtensionWorkingMode(GetIssueTrackerExtension()).ToString();
                    break;
                case "extensionprefix":
                    configValue = GetExtensionPrefix(GetIssueTrackerExtension());
                    break;
                case "defaultrepserver":
                    configValue = ClientConfig.Get().GetClientConfigData().WorkspaceServer;
                    break;
                case "wkconfigdir":
                    configValue = ClientConfig.Get().GetWkConfigDir();
                    break;
                default:
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
            }

            notifier.NotifyMessage(configValue);
            return 0;
        }

        /// <summary>
        /// Returns null when there is no current workspace; otherwise the extension is looked up by
        /// the workspace's client path.
        /// </summary>
        private IssueTrackerExtension GetIssueTrackerExtension()
        {
            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

            if (wkInfo == null)
                return null;

            return IssueTrackerExtensionCache.GetIssueTracker(
                GlobalConfig.Instance, wkInfo.ClientPath);
        }

        private static ExtensionWorkingMode GetExtensionWorkingMode(
            IssueTrackerExtension issueTracker)
        {
            return issueTracker == null
                ? ExtensionWorkingMode.None
                : issueTracker.GetWorkingMode();
        }

        /// <summary>
        /// Without an extension, the prefix is the text "None", the same as the working-mode
        /// output, rather than an empty string.
        /// </summary>
        private static string GetExtensionPrefix(
            IssueTrackerExtension issueTracker)
        {
            return issueTracker == null
                ? ExtensionWorkingMode.None.ToString()
                : issueTracker.AttributePrefix;
        }
    }
}
