/*
 * Gives the panel a cloud server name. Initialize uses the configured default when one is set.
 * Otherwise a background waiter reads the stored credentials, asks the REST API for the user's
 * cloud servers, saves the first one to the GUI config, and passes it to the panel when the work
 * finishes.
 */
using System;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace PlasticGui.Configuration.CloudEdition
{
    public static class GetFirstCloudServer
    {
        public interface IPanel
        {
            void SetCloudServer(string organizationName);
        }

        public static void Initialize(
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            IPanel panel)
        {
            string defaultCloudServer = PlasticGuiConfig.Get().Configuration.DefaultCloudServer;

            // Only null counts as unset; an empty configured value is passed to the panel as it
            // is.
            if (defaultCloudServer != null)
            {
                panel.SetCloudServer(defaultCloudServer);
                return;
            }

            AsyncRetrieveCloudServer(restApi, progressControls, panel);
        }

        public static string GetCloudServer(
            IPlasticWebRestApi restApi, 
            string userName, 
            string password)
        {
            restApi.SetToken(BuildWebApiToken.FromUserPassword(userName, password));

            OrganizationsResponse organizationsGetInfo = restApi.GetCloudServers();

            // An API error or an empty list gives an empty string rather than null. The async
            // caller therefore saves it and shows no error for it.
            if (organizationsGetInfo.Error != null
                || organizationsGetInfo.CloudServers.Count == 0)
                return string.Empty;

            return organizationsGetInfo.CloudServers[0];
        }

        static void AsyncRetrieveCloudServer(
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            IPanel panel)
        {
            // Stays null when the stored mode is not LDAP or when the background work throws; the
            // completion delegate treats null as failure.
            string cloudServer = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                delegate
                {
                    CloudEditionCreds.Data creds = CloudEditionCreds.GetFromClientConf();

                    // Only LDAP mode yields a user/password pair here. For any other mode the
                    // lookup is skipped, nothing is saved, and cloudServer stays null.
                    if (creds.WorkingMode != SEIDWorkingMode.LDAPWorkingMode)
                        return;

                    cloudServer = GetFirstCloudServer.GetCloudServer(
                        restApi, creds.Email, creds.Password);
                    SaveCloudServer.ToPlasticGuiConfig(cloudServer);
                },
                delegate
                {
                    // An exception and a null result can both hold, and then two errors are shown.
                    // The panel is still updated, with null.
                    if (waiter.Exception != null)
                    {
                        string message = string.Format("{0}: {1}",
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.CantRetrieveCloudOrganization),
                            waiter.Exception.Message);
                        progressControls.ShowError(message);
                    }

                    if (cloudServer == null)
                    {
                        progressControls.ShowError(
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.CouldNotGetOrganizationName,
                                "plastic"));
                    }

                    panel.SetCloudServer(cloudServer);
                });
        }
    }
}
