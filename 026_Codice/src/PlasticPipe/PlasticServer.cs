using System;
using System.Collections.Generic;
using Codice.CM.Common;

namespace PlasticPipe
{
    public class BuildPlasticServer
    {
        /// <summary>
        /// Map from input string to result, locked on the dictionary itself; after
        /// DisableForTesting nulls it, lookups miss and stores are ignored.
        /// </summary>
        public class PlasticServerCache
        {
            internal bool TryGet(string server, out PlasticServer result)
            {
                result = null;

                if (mCachedServers == null)
                {
                    return false;
                }

                lock (mCachedServers)
                {
                    return mCachedServers.TryGetValue(server, out result);
                }
            }

            internal void Set(string url, PlasticServer value)
            {
                if (mCachedServers == null) { return; }

                lock (mCachedServers)
                {
                    // The first stored value wins; a later Set for the same key is ignored.
                    if (mCachedServers.ContainsKey(url)) { return; }
                    mCachedServers.Add(url, value);
                }
            }

            public void DisableForTesting() { mCachedServers = null; }

            Dictionary<string, PlasticServer> mCachedServers = new Dictionary<string, PlasticServer>();
        };

        public void SetAlternativeCloudServer(string alternativeCloudServerUrl)
        {
            // The URL goes through FromString, so it is cached too. Strings this builder has
            // already parsed keep their cached result, so this must be called before the URLs it
            // should affect are parsed.
            mAlternativeCloudServer = FromString(alternativeCloudServerUrl);
        }

        public PlasticServer FromString(string url)
        {
            if (url == null) { return PlasticServer.Invalid; }

            PlasticServer result;

            // Cache hits return the same instance, so a later SetHostAndPortForCloudServer on it
            // is seen by every holder.
            if (mPlasticServerCache.TryGet(url, out result))
            {
                return result;
            }

            string originalUrl = url;
            string protocol = ParseProcotol(url);

            string host;
            int port;
            string organization;
            string cloudAlias;
            bool bIsTube;
            bool bIsLocalOnly;

            ParseHost(url, mAlternativeCloudServer, ref protocol,
                out host, out port, out organization, out cloudAlias, out bIsTube, out bIsLocalOnly);

            // Failures are cached as well, for example myhost with no port and no known alias, or
            // myhost:abc whose port does not parse.
            if (string.IsNullOrEmpty(host))
            {
                mPlasticServerCache.Set(url, PlasticServer.Invalid);
                return PlasticServer.Invalid;
            }

            if (string.IsNullOrEmpty(protocol))
                protocol = "plastic";

            result = new PlasticServer(
                originalUrl, protocol, host, port, organization,
                cloudAlias, bIsTube, bIsLocalOnly,
                GetFullFormedUrl(protocol, bIsTube, host, port));

            mPlasticServerCache.Set(url, result);
            return result;
        }

        public bool IsCloudUrl(string url)
        {
            PlasticServer ps = FromString(url);

            if (ps == PlasticServer.Invalid)
                return false;

            return ps.IsCloud;
        }

        static void ParseHost(
            string url, PlasticServer alternativeCloudServer,
            ref string protocol,
            out string host, out int port, out string organization,
            out string cloudAlias, out bool bIsTube, out bool bIsLocalOnly)
        {
            string serverPart = SafeExtractProtocol(url, protocol);

            string uri = SafeExtractUri(serverPart);

            organization = ServerOrganizationParser.GetOrganizationFromServer(uri);

            if (!string.IsNullOrEmpty(organization))
                uri = ServerOrganizationParser.GetServerWithoutOrganization(uri);

            host = string.Empty;
            cloudAlias = string.Empty;
            port = 0;
            bIsTube = false;
            bIsLocalOnly = false;
            string detectedAlias = string.Empty;

            // The tube test comes first, because tube:name also has a colon and would otherwise be
            // read as host tube with a non-numeric port. A colon at index 0 is not taken as a port
            // separator.
            if (uri.StartsWith(TUBE_PREFIX + ":"))
                ParseTube(uri, out host, out port, out bIsTube);
            else if (uri.IndexOf(':') > 0)
                ParseHostWithPort(uri, out host, out port);
            else if (IsCloudHost(uri, alternativeCloudServer, out detectedAlias))
                ParseCloudAlias(out host, out port, ref protocol);
            else if (IsLocalOnlyServer(uri))
                ParseLocalOnlyServerAlias(out host, out port, out protocol, out bIsLocalOnly);

            // IsCloudHost leaves detectedAlias null when it returns false, so only a matched bare
            // alias is copied here.
            if (!string.IsNullOrEmpty(detectedAlias))
                cloudAlias = detectedAlias;

            if (string.IsNullOrEmpty(host))
                return;

            // An explicit host that is itself a cloud name, such as CLOUD_HOST_NAME:8088 without a
            // scheme, defaults to ssl and is marked as cloud.
            if (IsCloudHost(host, alternativeCloudServer, out detectedAlias))
            {
                if (string.IsNullOrEmpty(protocol))
                    protocol = "ssl";

                if (!string.IsNullOrEmpty(detectedAlias))
                    cloudAlias = detectedAlias;
            }
        }

        static string SafeExtractUri(string serverPart)
        {
            string result = serverPart;
            // Only a slash after the first character cuts the string; a leading slash leaves it
            // unchanged.
            int indexOfPath = serverPart.IndexOf('/');
            if (indexOfPath > 0)
                result = serverPart.Substring(0, indexOfPath);

            return result;
        }

        static void ParseTube(string hostPart, out string host, out int port, out bool bIsTube)
        {
            // Parts after the name are ignored, and port -1 marks that no port was given.
            string[] args = hostPart.Split(new char[] { ':' });
            bIsTube = true;
            host = args[1];
            port = -1;
        }

        static void ParseHostWithPort(string hostPart, out string host, out int port)
        {
            // A port that is not an integer leaves host empty, which FromString turns into
            // Invalid; parts after the second colon are ignored.
            string[] args = hostPart.Split(new char[] { ':' });
            host = string.Empty;

            if (!int.TryParse(args[1], out port))
                return;

            host = args[0];
        }

        static void ParseCloudAlias(out string host, out int port, ref string protocol)
        {
            host = UNRESOLVED_CLOUD_REGION_HOST_NAME;
            port = -1;

            // Only sudt and ssl are kept; plastic, any other scheme or none becomes ssl.
            if (protocol != "sudt" &&
                protocol != "ssl")
            {
                protocol = "ssl";
            }
        }

        static void ParseLocalOnlyServerAlias(out string host, out int port, out string protocol, out bool bIsLocalOnly)
        {
            host = LOCAL_ONLY_SERVER_HOST_NAME;
            port = LOCAL_ONLY_SERVER_PORT;
            bIsLocalOnly = true;
            protocol = "plastic";
        }

        internal static string SafeExtractProtocol(string url, string protocol)
        {
            // A null protocol means ParseProcotol found no scheme, so there is nothing to strip.
            if (protocol == null)
                return url;

            if (!url.StartsWith(protocol))
                return url;

            // Skips the scheme and the three-character separator.
            return url.Substring(protocol.Length + ProtocolSeparator.Length);
        }

        static bool IsCloudHost(string host, PlasticServer alternativeCloudServer, out string cloudAlias)
        {
            if (string.IsNullOrEmpty(host))
            {
                cloudAlias = null;
                return false;
            }

            // Names in CloudServer.Aliases are matched first, ignoring case, and the alias is
            // reported as written in that list; the two fixed host names and the alternative
            // server's host all report cloud.
            foreach (string alias in CloudServer.Aliases)
            {
                if (!host.Equals(alias, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                cloudAlias = alias;
                return true;
            }

            if (host.Equals(CLOUD_HOST_NAME, StringComparison.InvariantCultureIgnoreCase)
                || host.Equals(CLOUD_AZURE_HOST_NAME, StringComparison.InvariantCultureIgnoreCase))
            {
                cloudAlias = "cloud";
                return true;
            }

            // Compared by reference with the sentinel, so this check is skipped until
            // SetAlternativeCloudServer stores a parsed URL.
            if (alternativeCloudServer != PlasticServer.Invalid)
            {
                if (host.Equals(alternativeCloudServer.Host, StringComparison.OrdinalIgnoreCase))
                {
                    cloudAlias = "cloud";
                    return true;
                }
            }

            cloudAlias = null;
            return false;
        }

        internal static string ParseProcotol(string url)
        {
            //check for "://"
            string[] parts = url.Split(new string[] { ProtocolSeparator }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 2) return null;

            return parts[0];
        }

        internal static bool IsLocalOnlyServer(string host)
        {
            if (string.IsNullOrEmpty(host))
                return false;

            return host.Equals("local", StringComparison.InvariantCultureIgnoreCase);
        }

        private static string GetFullFormedUrl(string protocol, bool bIsTube, string host, int port)
        {
            if (!bIsTube)
                return string.Format("{0}{1}{2}:{3}",
                    protocol, ProtocolSeparator, host, port);

            return string.Format("{0}{1}{2}:{3}",
                protocol, ProtocolSeparator, TUBE_PREFIX, host);
        }

        PlasticServerCache mPlasticServerCache = new PlasticServerCache();

        /// <summary>
        /// Compared by reference with Invalid to tell whether an alternative cloud host has been
        /// set.
        /// </summary>
        PlasticServer mAlternativeCloudServer = PlasticServer.Invalid;

        // Until we remove the official cloud url from the config services, we still
        // have to consider differences in the host if the user has the 'wrong' url
        const string CLOUD_HOST_NAME = "cloud.vcs-service.example";
        public const string UNRESOLVED_CLOUD_REGION_HOST_NAME = "unresolved-cloud-region.vcs-service.example";
        const string CLOUD_AZURE_HOST_NAME = "production-vcs.cloudhost.example";

        internal const string ProtocolSeparator = "://";
        internal const string TUBE_PREFIX = "tube";

        const string LOCAL_ONLY_SERVER_HOST_NAME = "127.0.0.1";
        const int LOCAL_ONLY_SERVER_PORT = 8084;
    }

    /// <summary>
    /// Parsed server description: every part is read-only except host and port, which
    /// SetHostAndPortForCloudServer can replace.
    /// </summary>
    public class PlasticServer
    {
        public readonly string OriginalUrl;
        public readonly string Protocol;
        public readonly string Organization;
        public readonly string CloudAlias;
        public readonly bool IsTube;
        public readonly bool IsLocalOnly;
        public readonly string FullFormedUrl;

        public string Host { get { return mHost; } }
        public int Port { get { return mPort; } }
        /// <summary>
        /// A server counts as cloud exactly when parsing detected a cloud alias.
        /// </summary>
        public bool IsCloud { get { return !string.IsNullOrEmpty(CloudAlias); } }

        string mHost;
        int mPort;
        bool mbPortDefinedInOriginalUrl = false;

        internal PlasticServer(
            string originalUrl,
            string protocol,
            string host,
            int port,
            string organization,
            string cloudAlias,
            bool bIsTube,
            bool bIsLocalOnly,
            string fullFormedUrl)
        {
            OriginalUrl = originalUrl;
            Protocol = protocol;
            mHost = host;
            mPort = port;
            Organization = organization;
            CloudAlias = cloudAlias;
            IsTube = bIsTube;
            IsLocalOnly = bIsLocalOnly;
            FullFormedUrl = fullFormedUrl;
            // -1 means the input gave no port, as for a bare cloud alias, so a later
            // SetHostAndPortForCloudServer may fill it in.
            mbPortDefinedInOriginalUrl = port != -1;
        }

        public bool EqualsTo(PlasticServer server)
        {
            if (server == PlasticServer.Invalid || server == null)
                return false;

            if (server == PlasticServer.Invalid)
                return false;

            // Two cloud servers match on organization and alias alone, ignoring host, port and
            // protocol; a cloud server never equals a non-cloud one.
            if (IsCloud && !server.IsCloud)
                return false;

            if (IsCloud)
                return IsSameOrganization(Organization, server.Organization) &&
                       IsSameCloudAlias(CloudAlias, server.CloudAlias);

            // Non-cloud servers must agree on every parsed part, with host and organization
            // compared ignoring case.
            return
                Protocol == server.Protocol &&
                IsSameOrganization(Organization, server.Organization) &&
                IsTube == server.IsTube &&
                IsLocalOnly == server.IsLocalOnly &&
                Host.Equals(server.Host, StringComparison.OrdinalIgnoreCase) &&
                Port == server.Port;
        }

        public static bool IsSameOrganization(string organization1, string organization2)
        {
            // Null and empty count as the same missing organization.
            if (string.IsNullOrEmpty(organization1))
                return string.IsNullOrEmpty(organization2);

            return organization1.Equals(organization2, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSameCloudAlias(string alias1, string alias2)
        {
            if (string.IsNullOrEmpty(alias1))
                return string.IsNullOrEmpty(alias2);

            return alias1.Equals(alias2, StringComparison.OrdinalIgnoreCase);
        }

        public string GetString()
        {
            // Unlike FullFormedUrl, this leaves out a port of -1 and the tube prefix.
            string retVal = Protocol + "://" + Host;
            if (Port != -1)
                retVal += ":" + Port;

            return retVal;
        }

        /// <summary>
        /// Shared sentinel returned for unparsable input; callers detect it by reference.
        /// </summary>
        public static PlasticServer Invalid =
            new PlasticServer("invalid", string.Empty, string.Empty, -1,
                string.Empty, string.Empty, false, false, string.Empty);

        public static PlasticServer ParseForTesting(string server)
        {
            // A fresh builder on each call, so no cache or alternative cloud server carries over
            // between calls.
            return new BuildPlasticServer().FromString(server);
        }

        public void SetHostAndPortForCloudServer(string host, int port)
        {
            mHost = host;
            // A port written in the original URL is kept; only a missing one is replaced.
            if (!mbPortDefinedInOriginalUrl)
                mPort = port;
        }

        public bool IsLocalhost()
        {
            // Local-only servers count as localhost whatever their host is.
            if (IsLocalOnly) return true;

            if (mHost == null) return false;

            return mHost.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || mHost.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || mHost.Equals("::1", StringComparison.OrdinalIgnoreCase);
        }
    }
}
