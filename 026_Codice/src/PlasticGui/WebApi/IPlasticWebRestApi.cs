/*
 * Contract for web REST calls: sign up, cloud servers, drives and datacenters, SSO providers,
 * organization checks and creation, help actions, welcome page, OAuth token, organization emails,
 * default cloud alias and new version checks. Sign up and organization creation both answer with
 * an ErrorResponse.
 */
using System.Net;

using PlasticGui.WebApi.Requests;
using PlasticGui.WebApi.Responses;

using Codice.CM.Common;

namespace PlasticGui.WebApi
{
    public interface IPlasticWebRestApi
    {
        ErrorResponse SignUp(SignUpRequest signupRequest);

        OrganizationsResponse GetCloudServers();

        CloudDrivesResponse GetCloudDrives();

        DatacentersResponse GetDatacenters();

        SsoProvidersResponse GetSSOProviders(string cloudServer);

        IsValidOrganizationNameResponse IsValidOrganization(string name);

        ErrorResponse CreateOrganization(CreateOrganizationRequest createOrganizationRequest);

        CloudOrganizationHelpActionsResponse GetCloudOrganizationHelpActions(string cloudServer);

        WelcomePageResponse GetWelcomePage(string cloudServer);

        void SetToken(string token);

        OAuthTokenResponse GetOAuthToken(string cloudServer, string sessionId);

        EmailResponse SendOrganizationsEmail(SendOrganizationEmailRequest sendOrganizationEmailRequest);

        string GetDefaultCloudAlias();

        NewVersionResponse GetNewVersion(string currentVersion, Edition edition);

        /// <summary>
        /// The only member exposing System.Net directly, returning the raw WebResponse for a URI.
        /// </summary>
        WebResponse GetWebResponse(string uri);
    }
}
