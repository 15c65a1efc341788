/*
 * Sends a trigger's data as a JSON POST to one endpoint and reports failures. ExecuteTrigger
 * builds the request, writes the serialized environment and then waits for the reply. A
 * WebException that carries a response body is replaced by an Exception holding that body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

using Codice.CM.Common;
using Codice.CM.Triggers;

using Newtonsoft.Json;

namespace Codice.CM.Triggers
{
    class WebTriggerClient : IWebTriggerClient
    {
        const string INPUT_KEY = "INPUT";
        internal const string CONTENT_KEY = "content";

        public WebTriggerClient(string endpointUri)
        {
            mEndpointUri = endpointUri;
        }

        public void ExecuteTrigger(
            Dictionary<string, string> environment,
            List<string> inputLines,
            HumanReadableMessage humanReadableMessage)
        {
            HttpWebRequest request = BuildWebTriggerHttpRequest.BuildRequest(mEndpointUri);
            BuildWebTriggerHttpRequest.WriteDataToRequest(request, GetSerializedData(
                environment,
                inputLines,
                BuildWebTriggerHttpRequest.HumanReadableMessageToString(humanReadableMessage)));

            try
            {
                // The body is discarded and only a successful status matters, because GetResponse
                // throws WebException for error statuses.
                using (HttpWebResponse ignored = (HttpWebResponse) request.GetResponse()) { }
            }
            catch (WebException e)
            {
                Exception responseException = BuildWebTriggerHttpRequest.BuildWebResponseException(e.Response);

                // With no body available, the original WebException is rethrown with its stack
                // intact.
                if (responseException == null)
                    throw;

                throw responseException;
            }
        }

        static string GetSerializedData(
            Dictionary<string, string> environment,
            List<string> inputLines,
            string humanReadableMessage)
        {
            // Writes into the caller's dictionary and overwrites any existing INPUT or content
            // keys. INPUT holds the lines as JSON text nested inside the outer JSON; for example,
            // lines a and b become the string value ["a","b"], and null lines become "[]".
            environment[INPUT_KEY] = inputLines != null ? JsonConvert.SerializeObject(inputLines) :
                JsonConvert.SerializeObject(new ArrayList());

            environment[CONTENT_KEY] = humanReadableMessage;

            return JsonConvert.SerializeObject(environment);
        }

        string mEndpointUri;
    }
}
