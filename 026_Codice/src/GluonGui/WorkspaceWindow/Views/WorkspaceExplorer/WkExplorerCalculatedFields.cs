/*
 * Bundles the status loader, computed sizes and configuration mode used by the workspace explorer,
 * all fixed at construction. The two factories pick the mode: explorer mode carries a status
 * loader, while configuration mode leaves it null. GetStatusLoader therefore returns null in
 * configuration mode, which ItemIcon.GetFlagsFromStatus treats as having no status.
 */
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class WkExplorerCalculatedFields
    {
        StatusLoader mStatusLoader;
        CalculatedSizes mCalculatedSizes;
        ConfigurationMode mConfigMode;

        public static WkExplorerCalculatedFields BuildForExplorerMode(
            StatusLoader statusLoader,
            CalculatedSizes calculatedSizes)
        {
            return new WkExplorerCalculatedFields(
                ConfigurationMode.Explorer, statusLoader, calculatedSizes);
        }

        public static WkExplorerCalculatedFields BuildForConfigurationMode(
            CalculatedSizes calculatedSizes)
        {
            return new WkExplorerCalculatedFields(
                ConfigurationMode.Configuration, calculatedSizes);
        }

        internal ConfigurationMode GetConfigurationMode()
        {
            return mConfigMode;
        }
        public StatusLoader GetStatusLoader()
        {
            return mStatusLoader;
        }

        public CalculatedSizes GetCalculatedSizes()
        {
            return mCalculatedSizes;
        }

        WkExplorerCalculatedFields(
            ConfigurationMode configMode,
            StatusLoader statusLoader,
            CalculatedSizes calculatedSizes)
        {
            mConfigMode = configMode;
            mStatusLoader = statusLoader;
            mCalculatedSizes = calculatedSizes;
        }

        /// <summary>
        /// mStatusLoader is left at its default null in this mode.
        /// </summary>
        WkExplorerCalculatedFields(
            ConfigurationMode configMode,
            CalculatedSizes calculatedSizes)
        {
            mConfigMode = configMode;
            mCalculatedSizes = calculatedSizes;
        }
    }
}
