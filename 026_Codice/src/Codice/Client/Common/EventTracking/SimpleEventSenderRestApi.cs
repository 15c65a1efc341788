/*
 * Uploads a stored file of events to the web API, serving as the REST back end that an event
 * sender calls. PutEvents tries each cloud-edition token in turn and streams the whole file in a
 * PUT request on every attempt. It reports success on the first response whose error code is Ok.
 * An empty response or an error code moves on to the next token, while any exception ends all
 * attempts, is logged along with its inner exception, and yields false.
 */
using System;
using System.IO;
using System.Net;

using Codice.Client.Common.WebApi;
using Codice.LogWrapper;

using CodiceApp.EventTracking;

using Newtonsoft.Json;

namespace Codice.Client.Common.EventTracking
{
    public class SimpleEventSenderRestApi : EventSender.IRestApi
    {
        /// <summary>
        /// Uses the default web API addresses; the other constructor accepts a different set.
        /// </summary>
        public SimpleEventSenderRestApi() : this(PlasticWebApiUris.BuildDefault())
        {
        }

        public SimpleEventSenderRestApi(PlasticWebApiUris webApiUris)
        {
            mWebApiUris = webApiUris;
        }

        bool EventSender.IRestApi.PutEvents(string eventsFilePath, int readerMaxRetries)
        {
            Uri endpoint = mWebApiUris.GetFullUri("/api/event");

            try
            {
                System.Collections.Generic.List<string> webApiTokensForCloudEditionUser =
                    CmConnection.Get().BuildWebApiTokensForCloudEditionDefaultUser();

                foreach (string webApiTokenForCloudEditionUser in webApiTokensForCloudEditionUser)
                {
                    // The file is reopened for each token, so every attempt sends it from the
                    // start; readerMaxRetries is passed to storage when the file is opened.
                    using (FileStream fileStream = EventStorage.GetFileStream(
                        eventsFilePath, FileAccess.ReadWrite, readerMaxRetries))
                    {
                        RegisterEventsResponse response =
                            PutFile<RegisterEventsResponse>(
                                endpoint, webApiTokenForCloudEditionUser, fileStream);

                        if (response != null &&
                            response.Error == RegisterEventsResponse.ErrorCode.Ok)
                        {
                            return true;
                        }

                        if (response == null)
                        {
                            mLog.Debug("Could not send event. Server returned an empty response.");
                            continue;
                        }

                        // An error code is logged and, like an empty response, leads on to the
                        // next token.
                        mLog.DebugFormat(
                            "Could not send event. Server returned error code {0} ({1}): {2}",
                            response.ErrorCodeValue, response.Error, response.Message);
                    }
                }

                // Reached when there are no tokens or when every attempt failed.
                mLog.DebugFormat(
                    "Could not find a valid token to send event {0}",
                    eventsFilePath);

                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, endpoint);
                return false;
            }
        }

        /// <summary>
        /// Copies the stream into the request body in 32 KB chunks, with ContentLength set to the
        /// stream's full length, so the stream is expected to be at position zero. The JSON
        /// response body is then parsed into T.
        /// </summary>
        static T PutFile<T>(Uri endpoint, string authToken, Stream stream)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(endpoint);
            request.Method = "PUT";
            request.ContentLength = stream.Length;
            request.ContentType = "application/octet-stream";
            request.Accept = "application/json";
            // The token is placed after the Basic scheme exactly as given, with no encoding
            // applied here.
            request.Headers.Add(
                HttpRequestHeader.Authorization,
                "Basic " + authToken);

            using (Stream requestStream = request.GetRequestStream())
            {
                byte[] buffer = new byte[32 * 1024];
                int bytesRead = 0;

                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                }
            }

            // An HTTP error status makes GetResponse throw, and PutEvents catches that, so only
            // successful responses reach the JSON parsing.
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
        }

        static void LogException(Exception ex, Uri endpoint)
        {
            mLog.ErrorFormat(
                "There was an error while calling '{0}': {1}",
                endpoint.ToString(),
                ex.Message);

            mLog.DebugFormat(
                "StackTrace:{0}{1}",
                Environment.NewLine,
                ex.StackTrace);

            // Only one level of inner exception is logged.
            if (ex.InnerException == null)
                return;

            mLog.ErrorFormat(
                "Inner exception: {0}",
                ex.InnerException.Message);

            mLog.DebugFormat(
                "StackTrace:{0}{1}",
                Environment.NewLine,
                ex.InnerException.StackTrace);
        }

        readonly WebApi.PlasticWebApiUris mWebApiUris;

        static readonly ILog mLog = LogManager.GetLogger("EventSenderRestApi");
    }
}
