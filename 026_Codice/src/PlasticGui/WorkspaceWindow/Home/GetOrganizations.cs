using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using static Codice.Client.Common.Connection.AskCredentialsToUser;
using Codice.Client.Common.WebApi;
using Codice.LogWrapper;
using Codice.Utils;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace PlasticGui.WorkspaceWindow.Home
{
    public class OrganizationInfo
    {
        /// <summary>
        /// Shared entry for the local server; its Name is the localized label, so code must use
        /// Server, not Name, to address it.
        /// </summary>
        public static readonly OrganizationInfo Local = new OrganizationInfo(
            PlasticLocalization.GetString(PlasticLocalization.Name.LocalServer))
            { IsLocal = true };

        public string Name { get; private set; }
        public bool IsLocal { get; private set; }

        public string Server
        {
            get
            {
                if (IsLocal)
                    return "local";

                return Name;
            }
        }

        public OrganizationInfo(string name)
        {
            Name = name;
        }
    }

    public static class GetOrganizations
    {
        public static List<OrganizationInfo> ForAccount(
            UserAccount account,
            IPlasticWebRestApi restApi)
        {
            // Credential prompts are turned off during the lookup and the previous handler is
            // restored in finally, even if a call throws.
            IGui previousGui = PlasticMethodExceptionHandling.GetCredentialsHandler();
            PlasticMethodExceptionHandling.InitializeAskCredentialsUi(null);

            try
            {
                OrganizationsResponse result = null;

                // The default option for on-premises servers is not storing the
                // tokens, so we have double Ask/Reject entries in the account.
                // We try first calling the server with Ask to not display
                // unnecessary UI in the uncommon cases where there are more than one
                // profile for the account, then if the call fails, we call it again
                // with the Reject entry.
                foreach (ServerProfile serverProfile in account.Profiles)
                {
                    EnsureFreshToken(serverProfile);

                    restApi.SetToken(GetWebApiToken(serverProfile));

                    // When every profile fails, the last response is kept, so its error is thrown
                    // by BuildOrganizationsList.
                    result = restApi.GetCloudServers();

                    if (IsSuccessfulResponse(result))
                        break;
                }

                return BuildOrganizationsList(result, account);
            }
            finally
            {
                PlasticMethodExceptionHandling.InitializeAskCredentialsUi(previousGui);
            }
        }

        static List<OrganizationInfo> BuildOrganizationsList(
            OrganizationsResponse response,
            UserAccount account)
        {
            List<OrganizationInfo> result = new List<OrganizationInfo>();

            // A null response happens only when the account has no profiles, giving an empty list
            // without the local entry.
            if (response == null)
                return result;

            if (response.Error != null)
                throw new Exception(response.Error.Message);

            foreach (string organization in response.CloudServers)
            {
                result.Add(new OrganizationInfo(organization));
            }

            // The local server is appended after the cloud organizations, so it always appears
            // last.
            if (account.HasLocalServer)
                result.Add(OrganizationInfo.Local);

            return result;
        }

        static void EnsureFreshToken(ServerProfile profile)
        {
            // The wildcard cloud profile names no real server, so there is nothing to check a
            // connection against.
            if (profile.Server == UserAccount.ANY_CLOUD_SERVER)
                return;

            try
            {
                // At the moment, CheckServerConnection is the easiest way to
                // trigger a token refresh, because we would need a full refactor
                // of PlasticMethodExceptionHandling.CheckSession in order to be
                // able to call the *@cloud aware part of the code:
                // GetSessionRefreshTokenResult.
                // Since this method triggers a SEID validation, we can spot Enterprise
                // authentication errors and fix them.
                Plastic.API.CheckServerConnection(profile.Server);
            }
            catch (Exception ex)
            {
                // A failed check is only logged; the token request still goes ahead with whatever
                // token is stored.
                mLog.ErrorFormat("Cannot check connection with server {0}: {1}",
                    profile.Server, ex.Message);
                mLog.Debug(ex.StackTrace);
            }
        }

        static string GetWebApiToken(ServerProfile profile)
        {
            return Plastic.API.BuildWebApiTokenForCloudEditionForUser(
                profile.Server,
                SEIDWorkingModeConverter.GetEnumWorkingMode(profile.WorkingMode),
                profile.SecurityConfig);
        }

        static bool IsSuccessfulResponse(OrganizationsResponse result)
        {
            if (result == null)
                return false;

            return result.Error == null;
        }

        static readonly ILog mLog = LogManager.GetLogger("GetOrganizations");
    }
}
