/*
 * Asks the cloud web API which region serves an organization. It builds the region URI for the
 * server's cloud alias and organization, then sends a GET with an empty body and deserializes the
 * JSON reply into a CloudOrganizationRegion. An empty reply gives false and a null region. A reply
 * that carries an Error gives false with the region still filled in, so the caller can read the
 * message.
 */
using System;
using System.IO;
using System.Net;

using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticPipe;
using PlasticPipe.Client;
using static PlasticPipe.PlasticProtocol.Client.ClientTransport;

using Newtonsoft.Json;

namespace Codice.Client.Common.Connection
{
    internal class GetCloudRegionWebApi : ResolveCloudServer.IWebApi
    {
        bool ResolveCloudServer.IWebApi.TryGetRegionForCloudServer(
            string user, string passwd,
            PlasticServer server,
            out CloudOrganizationRegion region)
        {
            Uri uri = mWebApiUris.GetFullUriForCloudAlias(
                server.CloudAlias,
                "/api/cloud/organizations/{0}/region",
                server.Organization);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";

            string token = BuildWebApiToken.FromUserPassword(user, passwd);
            if (!string.IsNullOrEmpty(token))
                request.Headers.Add("Authorization", "Basic " + token);

            request.ContentLength = 0;

            // GetResponse throws on failed requests rather than returning;
            // ResolveCloudServer.GetRegionFromApi catches and logs those exceptions.
            using (WebResponse response = request.GetResponse())
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
            {
                string result = streamReader.ReadToEnd();
                if (string.IsNullOrEmpty(result))
                {
                    region = null;
                    return false;
                }

                region = JsonConvert.DeserializeObject<CloudOrganizationRegion>(result);
                // The name is overwritten with the server's original URL before the error check,
                // so it is set even when false is returned.
                region.OrganizationName = server.OriginalUrl;

                if (region.Error != null)
                    return false;
            }
            return true;
        }

        readonly PlasticWebApiUris mWebApiUris = PlasticWebApiUris.BuildDefault();
    }
}
