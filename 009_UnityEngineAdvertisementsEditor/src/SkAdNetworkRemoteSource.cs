/*
 * A source fetched over the web, with its path used as the URL; opening it performs the request
 * and hands back the response body stream.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.IO;
    using System.Net;

    internal class SkAdNetworkRemoteSource : ISkAdNetworkSource {
        public string Path { get; internal set; }

        public Stream Open() {
            try {
                // This sets the process-wide protocol to TLS 1.2 before every request.
                ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls12;

                var request = (HttpWebRequest)WebRequest.Create(this.Path);
                var response = (HttpWebResponse)request.GetResponse();
                return response.GetResponseStream();
            } catch(WebException e) {
                UnityEngine.Debug.LogError($"Web Request error: {e.Message} | {e.StackTrace}");
                if (e.Response == null)
                    throw new WebException("Fetching skadnetwork failed.");

                var errorResponse = (HttpWebResponse) e.Response;
                UnityEngine.Debug.LogError($"Web Status Code: {errorResponse.StatusDescription}");
                throw new WebException("Fetching skadnetwork failed.");
            }
        }
    }
}
