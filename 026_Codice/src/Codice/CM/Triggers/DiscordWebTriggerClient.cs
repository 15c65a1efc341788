/*
 * Turns a trigger's HumanReadableMessage into a Discord webhook body and posts it to the endpoint
 * given at construction. ExecuteTrigger builds the request through BuildWebTriggerHttpRequest,
 * fills it with the JSON from FormatMessage and GetSerializedData, and waits for the response.
 * FormatMessage puts a title in the content and a single embed holding the author, the description
 * and a repository@server footer. Footer, Embeds and DiscordMessage are the shapes Newtonsoft.Json
 * serializes into that body.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Codice.CM.Common;
using Newtonsoft.Json;

namespace Codice.CM.Triggers
{
    internal class DiscordWebTriggerClient : IWebTriggerClient
    {
        public DiscordWebTriggerClient(string endpointUri)
        {
            mEndpointUri = endpointUri;
        }

        ///<summary>
        /// Do the web trigger execution.
        ///</summary>
        public void ExecuteTrigger(Dictionary<string, string> environment, List<string> inputLines, HumanReadableMessage humanReadableMessage)
        {
            // The body has to be written into the request before GetResponse sends it.
            var webRequest = BuildWebTriggerHttpRequest.BuildRequest(mEndpointUri);
            BuildWebTriggerHttpRequest.WriteDataToRequest(webRequest, GetSerializedData(FormatMessage(humanReadableMessage)));

            try
            {
                // Only success or failure matters here; the response is disposed at once and its
                // body is never read.
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return;
                }
            }
            catch (WebException ex)
            {
                // When no exception is built from the error response, the bare throw rethrows the
                // original WebException with its stack trace intact.
                Exception responseException = BuildWebTriggerHttpRequest.BuildWebResponseException(ex.Response);
                if (responseException == null)
                    throw;

                throw responseException;
            }
        }

        ///<summary>
        /// Format the message to be compatible with Discord's JSON structure: https://discord.com/developers/docs/resources/webhook
        ///</summary>
        private static DiscordMessage FormatMessage(HumanReadableMessage humanReadableMessage)
        {
            DiscordMessage message = new DiscordMessage();
            // The details found for this action feed the description and decide, through
            // IsDeleted, whether a link is added below.
            TriggersMessageDetails messageDetails = BuildWebTriggerHttpRequest.MessageDetailsList[humanReadableMessage.Action];

            // The title word is NEW after the action and NEXT before it, and MAX_MESSAGE_SIZE
            // (2000) is passed along as the length limit.
            message.Content = BuildWebTriggerHttpRequest.GetTitle(
                humanReadableMessage,
                humanReadableMessage.IsAfterAction ? NEW : NEXT,
                MAX_MESSAGE_SIZE);

            // "@" is always present, so a length of 1 means repository and server are both empty.
            // In that case FooterSection is set to null instead of holding a footer with just "@".
            string footerText = humanReadableMessage.Repository + "@" + humanReadableMessage.Server;
            Embeds embeds = new Embeds
            {
                Color = COLOR,
                Description = BuildWebTriggerHttpRequest.GetDescription(humanReadableMessage, messageDetails),
                Title = humanReadableMessage.Author,
                FooterSection = (footerText.Length <= 1) ? null : new Footer { Text = footerText }
            };

            message.Embeds = new List<Embeds>() { embeds };

            // The link is added only after the action, only when one is set, and never for a
            // deletion. It goes on a new line in angle brackets, appended to the single embed
            // built above.
            if (humanReadableMessage.IsAfterAction &&
                !string.IsNullOrEmpty(humanReadableMessage.PlasticLink) &&
                !messageDetails.IsDeleted)
            {
                message.Embeds[0].Description += "\n <" + humanReadableMessage.PlasticLink + ">";
            }

            return message;
        }

        ///<summary>
        /// Serializes message body to a string JSON.
        ///</summary>
        private static string GetSerializedData(DiscordMessage humanReadableMessage)
        {
            // Serializes with Newtonsoft's default settings, so a null FooterSection is written as
            // a null footer, not left out.
            return JsonConvert.SerializeObject(humanReadableMessage);
        }

        string mEndpointUri;

        private const int MAX_MESSAGE_SIZE = 2000;
        private const int COLOR = 15234920;
        private const string NEW = "New";
        private const string NEXT = "Next";


    }


    [System.Reflection.Obfuscation(Exclude = true)]
    public class Footer
    {
        /// <summary>
        /// Serialized under the lower-case key given here, so renaming the property does not change
        /// the JSON.
        /// </summary>
        [JsonPropertyAttribute("text")]
        public string Text { get; set; }
    }


    [System.Reflection.Obfuscation(Exclude = true)]
    public class Embeds
    {
        [JsonPropertyAttribute("color")]
        public int Color { get; set; }

        [JsonPropertyAttribute("title")]
        public string Title { get; set; }

        [JsonPropertyAttribute("description")]
        public string Description { get; set; }

        [JsonPropertyAttribute("footer")]
        public Footer FooterSection { get; set; }
    }


    [System.Reflection.Obfuscation(Exclude = true)]
    public class DiscordMessage
    {
        /// <summary>
        /// Key of the title text that FormatMessage builds.
        /// </summary>
        [JsonPropertyAttribute("content")]
        public string Content { get; set; }

        /// <summary>
        /// FormatMessage always puts exactly one embed in this list.
        /// </summary>
        [JsonPropertyAttribute("embeds")]
        public List<Embeds> Embeds { get; set; }
    }
}
