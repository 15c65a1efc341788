// Stand-in for the cloud web API that 026's client signs in through and lists organisations from. It is no sign-in
// service: an HTTP listener on a free port of this machine's loopback address answers the few endpoints that 026's
// sign-in flow calls, for one user and the organisations it is given. The sign-in page of a session takes that user's
// name and password and completes the session; the token poll answers InvalidSessionId until then and the session's
// tokens afterwards; the organisations call answers only with that user's name and an access token it handed out; the
// sign-in providers call answers the one provider of each organisation it holds. Errors come back in the body, as
// {"error": {"errorCode", "message"}}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

using Newtonsoft.Json;

namespace CloudWebApi
{
    public class StandInWebApi : IDisposable
    {
        public const string PROVIDER = "standin";

        public StandInWebApi(string user, string password, params string[] organizations)
        {
            mUser = user;
            mPassword = password;
            mOrganizations = organizations;
        }

        public Uri BaseUri { get; private set; }

        public void Start()
        {
            BaseUri = new Uri(string.Format("http://{0}:{1}/", IPAddress.Loopback, GetFreePort()));

            mListener = new HttpListener();
            mListener.Prefixes.Add(BaseUri.AbsoluteUri);
            mListener.Start();

            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            if (mListener != null)
                mListener.Close();
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    // Closed by Dispose.
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                string body = Route(context.Request, response);
                if (body == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        string Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Match match;

            match = Regex.Match(path, "^/api/oauth/([^/]+)/authorize/session/([^/]+)$");
            if (match.Success && match.Groups[1].Value == PROVIDER)
            {
                response.ContentType = "text/html";
                return SignInPage(request, Uri.UnescapeDataString(match.Groups[2].Value));
            }

            response.ContentType = "application/json";

            match = Regex.Match(path, "^/api/oauth/token/session/([^/]+)$");
            if (match.Success && request.HttpMethod == "GET")
                return Token(Uri.UnescapeDataString(match.Groups[1].Value));

            if (path == "/api/cloud/organizations" && request.HttpMethod == "GET")
                return Organizations(request.Headers["Authorization"]);

            match = Regex.Match(path, "^/api/cloud/organizations/([^/]+)/sso-providers$");
            if (match.Success && request.HttpMethod == "GET")
                return SsoProviders(Uri.UnescapeDataString(match.Groups[1].Value));

            return null;
        }

        string SignInPage(HttpListenerRequest request, string sessionId)
        {
            string note = string.Empty;

            if (request.HttpMethod == "POST")
            {
                NameValueCollection form;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                string user = form["user"], password = form["password"];

                if (user == mUser && password == mPassword)
                {
                    lock (mSessions)
                        mSessions[sessionId] = new SignedIn(user, NewToken(), NewToken());
                    return "<html><head><title>Signed in</title></head>" +
                        "<body>You are signed in. You may close this page.</body></html>";
                }

                note = "<p>Wrong user or password.</p>";
            }

            return string.Format(SIGN_IN_FORM, note, WebUtility.HtmlEncode(request.Url.AbsolutePath));
        }

        string Token(string sessionId)
        {
            SignedIn signedIn;
            lock (mSessions)
                mSessions.TryGetValue(sessionId, out signedIn);

            if (signedIn == null)
                return Error("InvalidSessionId", "The session is not signed in.");

            return JsonConvert.SerializeObject(new
            {
                accessToken = signedIn.AccessToken,
                refreshToken = signedIn.RefreshToken,
                user = signedIn.User
            });
        }

        string Organizations(string authorization)
        {
            string user, token;
            if (!ReadBasicCredentials(authorization, out user, out token) || !IsIssued(user, token))
                return Error("Unauthorized", "The user or the access token is not valid.");

            return JsonConvert.SerializeObject(new
            {
                organizations = mOrganizations,
                canCreateAnOrganization = false
            });
        }

        string SsoProviders(string organization)
        {
            if (!mOrganizations.Contains(organization))
                return Error("OrganizationNotFound", string.Format("The organization {0} does not exist.", organization));

            // Type 3 is the single sign-on kind of provider.
            return JsonConvert.SerializeObject(new
            {
                Providers = new[] { new { urlAction = PROVIDER, Type = 3, DisplayName = "Stand-in sign-in" } }
            });
        }

        bool IsIssued(string user, string accessToken)
        {
            lock (mSessions)
                return mSessions.Values.Any(s => s.User == user && s.AccessToken == accessToken);
        }

        static bool ReadBasicCredentials(string authorization, out string user, out string password)
        {
            user = null;
            password = null;

            if (authorization == null || !authorization.StartsWith("Basic "))
                return false;

            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length)));
            }
            catch (FormatException)
            {
                return false;
            }

            int separator = decoded.IndexOf(':');
            if (separator < 0)
                return false;

            user = decoded.Substring(0, separator);
            password = decoded.Substring(separator + 1);
            return true;
        }

        static string Error(string errorCode, string message)
        {
            return JsonConvert.SerializeObject(new { error = new { errorCode, message } });
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        static int GetFreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        class SignedIn
        {
            internal readonly string User;
            internal readonly string AccessToken;
            internal readonly string RefreshToken;

            internal SignedIn(string user, string accessToken, string refreshToken)
            {
                User = user;
                AccessToken = accessToken;
                RefreshToken = refreshToken;
            }
        }

        const string SIGN_IN_FORM = @"<html><head><title>Sign in</title></head><body>{0}
<form method=""post"" action=""{1}"">
<input name=""user"" /> <input name=""password"" type=""password"" /> <button type=""submit"">Sign in</button>
</form></body></html>";

        readonly string mUser;
        readonly string mPassword;
        readonly string[] mOrganizations;
        readonly Dictionary<string, SignedIn> mSessions = new Dictionary<string, SignedIn>();
        HttpListener mListener;
    }
}
