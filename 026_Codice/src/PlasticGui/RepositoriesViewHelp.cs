/*
 * Picks which help content the repositories view shows. Local servers get the repositories help.
 * Cloud servers get the cloud help, which also receives the configured default server and the
 * organization name taken from the cloud server string.
 */
using Codice.Client.Common;
using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Help;
using PlasticGui.Help.NewVersions;

namespace PlasticGui
{
    public class RepositoriesViewHelp
    {
        public static void Show(NewVersionNotificationControl newVersionNotificationControl,
            GuiHelp guiHelp, ShowHelp.IHelpPanel helpPanel, string filterText, int unfilteredReposCount,
            string cloudServer, bool isCloud, bool bFromHelpButton)
        {
            // Only isCloud decides the branch; the server string is not used to choose it.
            if (!isCloud)
            {
                ShowHelp.ForRepositories(guiHelp, unfilteredReposCount,
                    filterText, helpPanel, bFromHelpButton);
                return;
            }

            ShowHelp.ForCloud(guiHelp,
                unfilteredReposCount, filterText,
                ClientConfig.Get().GetDefaultServer(),
                CloudOrganizationName.GetFromCloudServer(cloudServer),
                helpPanel, bFromHelpButton);
        }
    }
}
