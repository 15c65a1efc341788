/*
 * Posts trigger notifications to a chat channel by sending a JSON body with a bearer token to a
 * web API. The constructor splits the configured endpoint into a base URI, a channel id and a
 * token. ExecuteTrigger merges the environment variables with the channel, a title text and at
 * most one attachment, posts the result, and maps web errors as the email client does.
 * SlackAttachment is the serialized shape of that attachment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Codice.CM.Common;

using Newtonsoft.Json;

namespace Codice.CM.Triggers
{
    internal class SlackWebTriggerClient : IWebTriggerClient
    {
        const string CHANNEL_KEY = "channel";
        const string TEXT_KEY = "text";
        const string ATTACHMENTS_KEY = "attachments";

        const int MAX_MESSAGE_SIZE = 4000;
    
        const string NEW = "New";
        const string NEXT = "Next";
        const string COLOR = "#0096B9";

        string mEndpointUri;
        string mChannelId;
        string mToken;

        public SlackWebTriggerClient(string endpointUri)
        {
            string[] endpointSplit = endpointUri.Split('/');
            mChannelId = endpointSplit[endpointSplit.Length - 2];
            mToken = endpointSplit[endpointSplit.Length - 1];
            int channelTokenLength = mChannelId.Length + mToken.Length + 2;
            mEndpointUri = endpointUri.Substring(0,
                endpointUri.Length - channelTokenLength);
        }

        public void ExecuteTrigger(
            Dictionary<string, string> environment,
            List<string> inputLines,
            HumanReadableMessage humanReadableMessage)
        {
            // The token travels in the Authorization header instead of the URI, which is why it
            // was cut from mEndpointUri.
            HttpWebRequest request = BuildRequest(mEndpointUri, mToken);

            BuildWebTriggerHttpRequest.WriteDataToRequest(
                request,
                GetSerializedData(
                    environment, mChannelId,
                    BuildWebTriggerHttpRequest.GetTitle(humanReadableMessage, humanReadableMessage.IsAfterAction ?
                    GetNewKey(humanReadableMessage) : NEXT, MAX_MESSAGE_SIZE),
                    GetAttachments(humanReadableMessage)));

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return;
                }
            }
            catch (WebException ex)
            {
                System.Exception exWithResponse = BuildWebTriggerHttpRequest.BuildWebResponseException(
                    ex.Response);

                if (exWithResponse == null)
                    throw;

                throw exWithResponse;
            }
        }

        private static string GetNewKey(HumanReadableMessage humanReadableMessage)
        {
            if (!humanReadableMessage.IsAfterAction || string.IsNullOrEmpty(humanReadableMessage.PlasticLink))
                return NEW;

            return string.Format("<{0}|{1}>", humanReadableMessage.PlasticLink, NEW);
        }

        /// <summary>
        /// Actions not found in MessageDetailsList get an empty list, so the post carries only the
        /// title text.
        /// </summary>
        private static List<SlackAttachment> GetAttachments(HumanReadableMessage humanReadableMessage)
        {
            TriggersMessageDetails action;
            if (!BuildWebTriggerHttpRequest.MessageDetailsList.TryGetValue(humanReadableMessage.Action, out action))
                return new List<SlackAttachment>();

            var footer = humanReadableMessage.Repository + "@" + humanReadableMessage.Server;
            // Length 1 means repository and server were both empty or null and only "@" remains;
            // the footer is then left blank.
            if (footer.Length == 1)
                footer = string.Empty;

            SlackAttachment attachment = new SlackAttachment()
            {
                AuthorName = humanReadableMessage.Author,
                Color = COLOR,
                Footer = footer,
                Text = BuildWebTriggerHttpRequest.GetDescription(humanReadableMessage, action),
            };
            return new List<SlackAttachment>() { attachment };
        }

        static HttpWebRequest BuildRequest(string endPointUri, string token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endPointUri);

            request.ContentType = "application/json";
            request.Method = "POST";
            request.Timeout = BuildWebTriggerHttpRequest.WEB_TRIGGER_TIMEOUT;
            request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Bearer {0}", token));

            return request;
        }

        /// <summary>
        /// Environment variables become top-level JSON fields; channel, text and attachments are
        /// written last, so they overwrite any environment entries with the same names.
        /// </summary>
        static string GetSerializedData(
            Dictionary<string, string> environment,
            string channelId,
            string textMessage,
            List<SlackAttachment> attachments)
        {
            Dictionary<string, object> keyValuePairs = environment.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
            keyValuePairs[CHANNEL_KEY] = channelId;
            keyValuePairs[TEXT_KEY] = textMessage;
            keyValuePairs[ATTACHMENTS_KEY] = attachments;
            return JsonConvert.SerializeObject(keyValuePairs);
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class SlackAttachment
    {
        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("author_name")]
        public string AuthorName { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("footer")]
        public string Footer { get; set; }

        /// <summary>
        /// Never set here, so it serializes as 0.
        /// </summary>
        [JsonProperty("ts")]
        public long TimeStamp { get; set; }
    }
}
