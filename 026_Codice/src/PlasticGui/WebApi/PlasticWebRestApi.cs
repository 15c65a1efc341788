/*
 * Wraps the web service endpoints behind IPlasticWebRestApi and IRestApi as blocking HTTP calls.
 * Each operation builds its URI from mWebApiUris and picks an auth token: the shared token stored
 * by SetToken, or one built for the cloud edition default user. It then hands off to the nested
 * Internal helpers, which send JSON over HttpWebRequest and deserialize the JSON reply into the
 * response type. Exceptions in the request stage are logged and turned into a response whose Error
 * has ErrorCode "ClientError", so callers check Error instead of catching. GetNewVersion returns
 * null instead, GetWebResponse lets exceptions through, and event upload uses a separate
 * HttpClient path that retries with each candidate token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;

using PlasticGui.WebApi.Requests;
using PlasticGui.WebApi.Responses;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.LogWrapper;
using CodiceApp.EventTracking;
using static CodiceApp.EventTracking.EventSender;
using PlasticPipe;

using Newtonsoft.Json;

namespace PlasticGui.WebApi
{
    public class PlasticWebRestApi : 
        IPlasticWebRestApi,
        IRestApi
    {
        /// <summary>
        /// Shared token, null until SetToken runs; volatile so a value set on one thread is seen by
        /// calls on another. Several methods fall back to the default-user token when it is null or
        /// empty, while GetCloudServers and GetCloudOrganizationHelpActions send it as is, and an
        /// empty value sends no Authorization header.
        /// </summary>
        volatile string mTokenForGettingCloudOrganizationsAndDatacenters = null;

        readonly PlasticWebApiUris mWebApiUris;
        /// <summary>
        /// Created on first use by PutEvents and reused by every later event upload from this
        /// instance.
        /// </summary>
        HttpClient mHttpClient;

        /// <summary>
        /// Uses the URI set from PlasticWebApiUris.BuildDefault.
        /// </summary>
        public PlasticWebRestApi()
            : this(PlasticWebApiUris.BuildDefault())
        {
        }

        public PlasticWebRestApi(PlasticWebApiUris webApiUris)
        {
            mWebApiUris = webApiUris;
        }
            
        /// <summary>
        /// Only stores the value; it affects every later call that reads the shared token.
        /// </summary>
        void IPlasticWebRestApi.SetToken(string token)
        {
            mTokenForGettingCloudOrganizationsAndDatacenters = token;
        }

        /// <summary>
        /// Uses the overload without a token, which passes an empty string, so the signup POST goes
        /// out with no Authorization header.
        /// </summary>
        ErrorResponse IPlasticWebRestApi.SignUp(SignUpRequest signupRequest)
        {
            Uri endpoint = mWebApiUris.GetFullUri("api/authentication/signup");
            try
            {
                return Internal.MakeApiRequest<SignUpRequest, ErrorResponse>(endpoint, HttpMethod.Post, signupRequest);
            }
            catch (Exception ex)
            {
                return new ErrorResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Sends the shared token without a fallback; on success every returned entry is rewritten
        /// through CloudServer.BuildFullyQualifiedName with the default cloud alias.
        /// </summary>
        OrganizationsResponse IPlasticWebRestApi.GetCloudServers()
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/organizations");
            try
            {
                var result = Internal.MakeApiRequest<OrganizationsResponse>(endpoint, HttpMethod.Get,
                    mTokenForGettingCloudOrganizationsAndDatacenters);

                // A server-reported error is returned before the rename step. An empty reply body
                // gives a null result, so this access throws and the catch reports it as
                // ClientError.
                if (result.Error != null)
                    return result;

                // Resolves to the public GetDefaultCloudAlias below, which reads the alias from
                // mWebApiUris.
                var cloudAlias = ((IPlasticWebRestApi)this).GetDefaultCloudAlias();

                // Replaces the list with a new one; a null CloudServers throws here and ends in
                // the catch below.
                result.CloudServers = result.CloudServers.Select(
                    org => CloudServer.BuildFullyQualifiedName(org, cloudAlias)).ToList();

                return result;
            }
            catch (Exception ex)
            {
                return new OrganizationsResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// POST with no body: the token-only MakeApiRequest sets ContentLength to 0.
        /// </summary>
        CloudDrivesResponse IPlasticWebRestApi.GetCloudDrives()
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/drives");
            try
            {
                var token = mTokenForGettingCloudOrganizationsAndDatacenters;
                if (string.IsNullOrEmpty(token))
                    token = CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();

                return Internal.MakeApiRequest<CloudDrivesResponse>(endpoint, HttpMethod.Post, token);
            }
            catch (Exception ex)
            {
                return new CloudDrivesResponse { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Always uses the default-user token and ignores the shared one.
        /// </summary>
        EmailResponse IPlasticWebRestApi.SendOrganizationsEmail(SendOrganizationEmailRequest sendEmailRequest)
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/send-organizations-email");
            try
            {
                return Internal.MakeApiRequest<SendOrganizationEmailRequest, EmailResponse>(endpoint, HttpMethod.Post,
                    CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser(),
                    sendEmailRequest);
            }
            catch (Exception ex)
            {
                return new EmailResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        DatacentersResponse IPlasticWebRestApi.GetDatacenters()
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/datacenters");
            try
            {
                var token = mTokenForGettingCloudOrganizationsAndDatacenters;
                if (string.IsNullOrEmpty(token))
                    token = CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();

                return Internal.MakeApiRequest<DatacentersResponse>(endpoint, HttpMethod.Get, token);
            }
            catch (Exception ex)
            {
                return new DatacentersResponse { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Parsing cloudServer happens before the try, so a parse failure reaches the caller as an
        /// exception, not as an Error. The URI is built for the parsed cloud alias with the
        /// organization in the path, and a null token sends no Authorization header.
        /// </summary>
        SsoProvidersResponse IPlasticWebRestApi.GetSSOProviders(string cloudServer)
        {
            PlasticServer server = CmConnection.Get().GetBuildPlasticServer().FromString(cloudServer);
            Uri endpoint = mWebApiUris.GetFullUriForCloudAlias(
                server.CloudAlias, "/api/cloud/organizations/{0}/sso-providers", server.Organization);
            try
            {
                return Internal.MakeApiRequest<SsoProvidersResponse>(endpoint, HttpMethod.Get, null);
            }
            catch (Exception ex)
            {
                return new SsoProvidersResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// The organization name is formatted straight into the URI path.
        /// </summary>
        IsValidOrganizationNameResponse IPlasticWebRestApi.IsValidOrganization(string organizationName)
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/organizations/{0}/is-valid", organizationName);
            try
            {
                var token = mTokenForGettingCloudOrganizationsAndDatacenters;
                if (string.IsNullOrEmpty(token))
                    token = CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();

                return Internal.MakeApiRequest<IsValidOrganizationNameResponse>(endpoint, HttpMethod.Get, token);
            }
            catch (Exception ex)
            {
                return new IsValidOrganizationNameResponse { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Same URI as GetCloudServers; only the POST method and the JSON body differ.
        /// </summary>
        ErrorResponse IPlasticWebRestApi.CreateOrganization(CreateOrganizationRequest createOrganizationRequest)
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/cloud/organizations");
            try
            {
                var token = mTokenForGettingCloudOrganizationsAndDatacenters;
                if (string.IsNullOrEmpty(token))
                    token = CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();

                return Internal.MakeApiRequest<CreateOrganizationRequest, ErrorResponse>(
                    endpoint, HttpMethod.Post, token, createOrganizationRequest);
            }
            catch (Exception ex)
            {
                return new ErrorResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Uses the shared token with no fallback; when it is null or empty the request carries no
        /// Authorization header.
        /// </summary>
        CloudOrganizationHelpActionsResponse
            IPlasticWebRestApi.GetCloudOrganizationHelpActions(string cloudServer)
        {
            PlasticServer server = CmConnection.Get().GetBuildPlasticServer().FromString(cloudServer);
            Uri endpoint = mWebApiUris.GetFullUriForCloudAlias(
                server.CloudAlias, "/api/cloud/organizations/{0}/help-actions", server.Organization);
            try
            {
                return Internal.MakeApiRequest<CloudOrganizationHelpActionsResponse>(endpoint, HttpMethod.Get,
                    mTokenForGettingCloudOrganizationsAndDatacenters);
            }
            catch (Exception ex)
            {
                return new CloudOrganizationHelpActionsResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// The URI comes from the parsed server's alias, but the token is always the default
        /// user's.
        /// </summary>
        WelcomePageResponse IPlasticWebRestApi.GetWelcomePage(string cloudServer)
        {
            PlasticServer server = CmConnection.Get().GetBuildPlasticServer().FromString(cloudServer);
            Uri endpoint = mWebApiUris.GetFullUriForCloudAlias(
                server.CloudAlias, "/api/cloud/organizations/{0}/welcome-page", server.Organization);
            try
            {
                return Internal.MakeApiRequest<WelcomePageResponse>(endpoint, HttpMethod.Get,
                    CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser());
            }
            catch (Exception ex)
            {
                return new WelcomePageResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// The base address comes from the cloudServer string and sessionId is placed in the path;
        /// the empty token means no Authorization header.
        /// </summary>
        OAuthTokenResponse IPlasticWebRestApi.GetOAuthToken(string cloudServer, string sessionId)
        {
            Uri endpoint = mWebApiUris.GetFullUriForCloudServer(
                cloudServer, "api/oauth/token/session/{0}", sessionId);
            try
            {
                return Internal.MakeApiRequest<OAuthTokenResponse>(endpoint, HttpMethod.Get, string.Empty);
            }
            catch (Exception ex)
            {
                return new OAuthTokenResponse() { Error = BuildLoggedErrorFields(ex, endpoint) };
            }
        }

        /// <summary>
        /// Path example: version V, edition string E and platform string P give
        /// /api/lastversion/after/V/for/E/P. No token is sent. Failures are logged and null is
        /// returned; an empty reply body also yields null, so callers must check for null rather
        /// than Error.
        /// </summary>
        NewVersionResponse IPlasticWebRestApi.GetNewVersion(string currentVersion, Edition edition)
        {
            Uri endpoint = mWebApiUris.GetFullUri(
                "/api/lastversion/after/{0}/for/{1}/{2}", 
                currentVersion,
                WebApiEndpoints.LastVersion.GetEditionString(edition),
                WebApiEndpoints.LastVersion.GetPlatformString());

            try
            {
                return Internal.MakeApiRequest<NewVersionResponse>(
                    endpoint, HttpMethod.Get, null);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Unable to retrieve new versions from '{0}': {1}",
                    endpoint.ToString(),
                    ex.Message);
                mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Plain GET to any URI with no error handling. HttpWebRequest throws WebException for
        /// error status codes, and the caller owns the returned WebResponse and must dispose it.
        /// </summary>
        WebResponse IPlasticWebRestApi.GetWebResponse(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(uri));
            return request.GetResponse();
        }

        /// <summary>
        /// Tries each candidate token in turn and returns true on the first reply with ErrorCode
        /// Ok. It returns false when no token works, when the token list is empty, or when anything
        /// throws. Example: with three tokens, where the first gets an error code and the second
        /// gets Ok, the file is uploaded twice and the method returns true.
        /// </summary>
        bool IRestApi.PutEvents(string eventsFilePath, int readerMaxRetries)
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/event");
            try
            {
                if (mHttpClient == null)
                    mHttpClient = new HttpClient();

                List<string> maybeValidTokens =
                    CmConnection.Get().BuildWebApiTokensForCloudEditionDefaultUser();

                foreach (string maybeValidToken in maybeValidTokens)
                {
                    // Reopened for every token so each upload reads the file from its start; the
                    // using disposes it on continue and on return alike.
                    using (var fileStream = EventStorage.GetFileStream(
                               eventsFilePath, FileAccess.ReadWrite, readerMaxRetries))
                    {
                        RegisterEventsResponse response = SendFile<RegisterEventsResponse>(
                            mHttpClient, endpoint, HttpMethod.Put, maybeValidToken, fileStream);

                        // Null when the reply body deserializes to nothing, for example an empty
                        // body.
                        if (response == null)
                        {
                            mLog.Debug("Could not send event. No response from server");
                            continue;
                        }

                        if (response.Error != RegisterEventsResponse.ErrorCode.Ok)
                        {
                            mLog.DebugFormat("Could not send event. Server returned error code {0} ({1}): {2}",
                                response.ErrorCodeValue, response.Error, response.Message);
                            continue;
                        }

                        return true;
                    }
                }

                mLog.DebugFormat("Could not find a valid token to send event {0}", eventsFilePath);

                return false;
            }
            catch (Exception ex)
            {
                // Logged only, because the bool result has no Error field to fill.
                LogException(ex, endpoint);
                return false;
            }
        }

        public string GetDefaultCloudAlias()
        {
            return mWebApiUris.GetDefaultCloudAlias();
        }

        /// <summary>
        /// Runs on HttpClient and blocks on the async calls. The token goes in a Basic
        /// Authorization header unchanged, and the body is deserialized whatever the HTTP status
        /// code is.
        /// </summary>
        static T SendFile<T>(HttpClient httpClient, Uri endpoint, HttpMethod httpMethod,
            string authToken, Stream stream)
        {
            using (var streamContent = new StreamContent(stream))
            using (var request = new HttpRequestMessage(httpMethod, endpoint))
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authToken);
                request.Content = streamContent;

                var response = httpClient.SendAsync(request).GetAwaiter().GetResult();

                return JsonConvert.DeserializeObject<T>(
                    response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        /// <summary>
        /// Logs the failure, then marks it with ErrorCode "ClientError" so it can be told apart
        /// from errors the server returned.
        /// </summary>
        static ErrorResponse.ErrorFields BuildLoggedErrorFields(
            Exception ex, Uri endpoint)
        {
            LogException(ex, endpoint);
            return new ErrorResponse.ErrorFields {ErrorCode = "ClientError", Message = ex.Message };
        }

        /// <summary>
        /// The message is logged at error level and the stack trace only at debug level.
        /// </summary>
        static void LogException(Exception ex, Uri endpoint)
        {
            mLog.ErrorFormat("There was an error while calling '{0}': {1}", endpoint.ToString(), ex.Message);
            mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
        }

        /// <summary>
        /// Shared by every instance and by the static helpers.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("PlasticWebRestApi");

        /// <summary>
        /// HttpWebRequest-based helpers behind every IPlasticWebRestApi call except GetWebResponse.
        /// </summary>
        static class Internal
        {
            /// <summary>
            /// Bodyless request; ContentLength 0 lets a POST such as GetCloudDrives go out with an
            /// empty body.
            /// </summary>
            internal static TRes MakeApiRequest<TRes>(Uri endpoint,
                HttpMethod httpMethod, string authToken)
            {
                HttpWebRequest req = WebRequest.CreateHttp(endpoint);
                req.Method = httpMethod.Method;
                
                // A null or empty token adds no header, which is how callers passing null or
                // string.Empty make anonymous requests.
                if (!string.IsNullOrEmpty(authToken))
                    AddTokenHeader(req.Headers, authToken);

                req.ContentLength = 0;

                return GetResponse<TRes>(req);
            }

            /// <summary>
            /// Convenience overload that passes string.Empty, so no Authorization header is sent.
            /// </summary>
            internal static TRes MakeApiRequest<TReq, TRes>(Uri endpoint,
                HttpMethod httpMethod, TReq body)
            {
                return MakeApiRequest<TReq, TRes>(
                    endpoint, httpMethod, string.Empty, body);
            }

            internal static TRes MakeApiRequest<TReq, TRes>(Uri endpoint,
                HttpMethod httpMethod, string authToken, TReq body)
            {
                HttpWebRequest req = WebRequest.CreateHttp(endpoint);
                req.Method = httpMethod.Method;
                req.ContentType = "application/json";
                
                if (!string.IsNullOrEmpty(authToken))
                    AddTokenHeader(req.Headers, authToken);

                // The body must be written and its stream closed before GetResponse, which sends
                // the request and waits for the reply.
                WriteBody(req, body);

                return GetResponse<TRes>(req);
            }

            /// <summary>
            /// Serializes with default Json.NET settings; disposing the writer flushes the JSON and
            /// closes the request stream.
            /// </summary>
            static void WriteBody(WebRequest request, object body)
            {
                using (Stream stream = request.GetRequestStream())
                using (StreamWriter requestWriter = new StreamWriter(stream))
                {
                    requestWriter.Write(JsonConvert.SerializeObject(body));
                }
            }

            /// <summary>
            /// GetResponse throws WebException for error status codes, so error bodies are never
            /// parsed here and instead reach the caller's catch. An empty body returns
            /// default(TRes), which is null for these response classes.
            /// </summary>
            static TRes GetResponse<TRes>(WebRequest request)
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                {
                    string responseData = responseReader.ReadToEnd();
                    if (string.IsNullOrEmpty(responseData))
                        return default(TRes);

                    return JsonConvert.DeserializeObject<TRes>(responseData);
                }
            }

            /// <summary>
            /// The token is used verbatim after "Basic "; no encoding is done here.
            /// </summary>
            static void AddTokenHeader(
                System.Net.WebHeaderCollection headers, string authToken)
            {
                headers.Add("Authorization", "Basic " + authToken);
            }
        }
    }
}
