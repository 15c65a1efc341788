/*
 * Shows the help content for the repositories view, choosing between the plain repositories help
 * and the cloud help by the isCloud flag.
 */
using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class RepositoriesViewHelp
    {
        public static void Show(
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            string filterText,
            int unfilteredReposCount,
            string cloudServer,
            bool isCloud,
            bool bFromHelpButton)
        {
            // Only the cloud branch uses cloudServer, deriving the organization name from it and
            // adding the default server from the client configuration.
            if (!isCloud)
            {
                ShowHelp.ForRepositories(
                    guiHelp, unfilteredReposCount,
                    filterText, helpPanel, bFromHelpButton);
                return;
            }

            ShowHelp.ForCloud(
                guiHelp, unfilteredReposCount, filterText, ClientConfig.Get().GetDefaultServer(),
                CloudOrganizationName.GetFromCloudServer(cloudServer),
                helpPanel, bFromHelpButton);
        }
    }
}
