/*
 * Resolves full web API URIs from a list of cloud alias and REST base URI pairs, chosen once at
 * construction. The list comes from the user config file if that file yields any entries;
 * otherwise the built-in defaults are used. The first entry is the fallback when no alias is
 * given, when a server is not a cloud server, or when an alias has no match. Each Get method
 * URI-escapes its arguments, fills a format template with them and resolves the result against the
 * chosen base URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlasticPipe;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common.WebApi
{
     public class PlasticWebApiUris
     {
         /// <summary>
         /// Pairs a cloud alias with the base URI that its REST calls resolve against; each usable
         /// line of the config file parses into one of these.
         /// </summary>
         public class EndpointUri
         {
            public readonly string CloudAlias;
            public readonly Uri RestBaseUri;

            public EndpointUri(string cloudAlias, Uri restBaseUri)
            {
                CloudAlias = cloudAlias;
                RestBaseUri = restBaseUri;
            }

            /// <summary>
            /// Returns null when the file is missing and also when reading or parsing throws. It
            /// returns an empty list when the file holds only blank, comment or malformed lines,
            /// and GetUrisToUse logs these two outcomes differently.
            /// </summary>
            public static List<EndpointUri> ReadFromFile(string filePath)
            {
                if (!File.Exists(filePath))
                    return null;

                List<EndpointUri> endpointUris = new List<EndpointUri>();
                try
                {
                    string line;
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            while ((line = sr.ReadLine()) != null)
                            {
                                EndpointUri endpointUri = ParseLine(line);
                                if (endpointUri != null)
                                    endpointUris.Add(endpointUri);
                            }
                        }
                    }
                    return endpointUris;
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat("Cannot read URIs specified at '{0}'. {1}", filePath, e.Message);
                    mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, e.StackTrace);
                    return null;
                }
            }

            static EndpointUri ParseLine(string line)
            {
                if (line == null)
                    return null;

                line = line.Trim();
                if (String.IsNullOrEmpty(line))
                    return null;

                if (line.StartsWith("//"))
                    // it's a comment
                    return null;

                if (line.IndexOf(';') < 0)
                    return new EndpointUri("cloud", new Uri(line));

                string[] elements = line.Split(';');
                // A line with more than one ';' splits into more than two parts, so it is skipped
                // and not guessed at.
                if (elements.Length != 2)
                {
                    mLog.DebugFormat("Malformed line in webapi.conf: '{0}'", line);
                    return null;
                }

                return new EndpointUri(elements[0], new Uri(elements[1]));
            }
        }

        public static PlasticWebApiUris BuildDefault()
        {
            return new PlasticWebApiUris(
                ConfigFileLocation.GetConfigFilePath(USER_DEFINED_URIS_FILE),
                DEFAULT_URIS);
        }

        public PlasticWebApiUris(string configFilePath, List<EndpointUri> defaultUris)
        {
            // Resolved once here. Later lookups index entry 0 of this list, so the list must not
            // be empty.
            mUrisToUse = GetUrisToUse(configFilePath, defaultUris);
        }

        public Uri GetFullUri(string partialUri, params string[] args)
        {
            return BuildUri(mUrisToUse[0].RestBaseUri, partialUri, args);
        }

        public Uri GetFullUriForCloudServer(string cloudServer, string partialUri, params string[] args)
        {
            // A string that does not parse as a server, or a server that is not a cloud server,
            // falls back to the first entry through GetFullUri.
            BuildPlasticServer builder = new BuildPlasticServer();
            PlasticServer server = builder.FromString(cloudServer);

            if (server != null && server.IsCloud) 
                return GetFullUriForCloudAlias(server.CloudAlias, partialUri, args);

            return GetFullUri(partialUri, args);
        }

        public Uri GetFullUriForCloudAlias(string cloudAlias, string partialUri, params string[] args)
        {
             return BuildUri(
                 FindBaseUriForCloudAlias(mUrisToUse, cloudAlias),
                 partialUri,
                 args);
        }

        public string GetDefaultCloudAlias()
        {
            return mUrisToUse[0].CloudAlias;
        }

        static Uri BuildUri(Uri baseUri, string partialUri, params string[] args)
        {
            string[] encodedArgs = new string[args.Length];

            for (int i = 0; i < args.Length; i++)
                encodedArgs[i] = Uri.EscapeDataString(args[i]);

            // Only the arguments are escaped, not the template. For example, the template
            // "api/authentication/credentials/{0}" with the argument "a b" becomes
            // "api/authentication/credentials/a%20b" and is resolved as a relative reference. A
            // template starting with '/' replaces any path the base URI carries.
            string url = String.Format(partialUri, encodedArgs);
            return new Uri(baseUri, url);
        }

        static Uri FindBaseUriForCloudAlias(List<EndpointUri> uris, string cloudAlias)
        {
             foreach (EndpointUri endpoint in uris)
             {
                 // The match is invariant and case-insensitive, so "CLOUD.CN" finds "cloud.cn". If
                 // aliases are duplicated, the first one listed wins.
                 if (String.Compare(endpoint.CloudAlias, cloudAlias, StringComparison.InvariantCultureIgnoreCase) == 0)
                 {
                     return endpoint.RestBaseUri;
                 }
             }

             mLog.WarnFormat("Didn't find a valid REST endpoint for cloud alias '{0}'. Defaulting to '{1}'",
                 cloudAlias, uris[0].RestBaseUri);

             return uris[0].RestBaseUri;
        }

        static List<EndpointUri> GetUrisToUse(string configFilePath, List<EndpointUri> defaultUris)
        {
            List<EndpointUri> uriList = EndpointUri.ReadFromFile(configFilePath);

            if (uriList == null)
            {
                mLog.DebugFormat("No user defined URIs in '{0}'. Will use default URIs.", configFilePath);
                return defaultUris;
            }

            // Reached when the file exists but produced no entries; falling back here keeps
            // mUrisToUse[0] valid.
            if (uriList.Count == 0)
            {
                mLog.WarnFormat("User defined URIs using '{0}', but the file is empty or could not be parsed! " +
                    "Will use default URIs!", configFilePath);
                return defaultUris;
            }

            return uriList;
        }

        /// <summary>
        /// The first entry here is the default alias and base URI whenever no user file supplies
        /// entries.
        /// </summary>
        static readonly List<EndpointUri> DEFAULT_URIS = new List<EndpointUri>
        {
            new EndpointUri("cloud", new Uri("https://www.cloud-service.example")),
            new EndpointUri("cloud.cn", new Uri("https://hub.cloud-service-cn.example"))
        };

        const string USER_DEFINED_URIS_FILE = "webapi.conf";

        readonly List<EndpointUri> mUrisToUse;

        static readonly ILog mLog = LogManager.GetLogger("RestApi");
    }
}
