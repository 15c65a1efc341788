/*
 * Sends trigger notifications as HTML email through a transactional email web API.
 * BuildFromPayload reads the comma-separated recipients from the trigger payload, and the API key,
 * sender and optional template name from the configuration variables, into a Params object. It
 * returns a client even when that fails, but with AreCorrect left false, so ExecuteTrigger then
 * only logs and sends nothing. ExecuteTrigger turns the human-readable message into HTML,
 * serializes a Request to JSON and posts it. The target is the plain-send endpoint or the
 * template-send endpoint, depending on whether a template name was configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Newtonsoft.Json;

namespace Codice.CM.Triggers
{
    internal class EmailWebTriggerClient : IWebTriggerClient
    {
        static readonly ILog mLog = LogManager.GetLogger("TriggerProcess");

        const string DEFAULT_SENDER_NAME = "Unity VCS";
        const string MAILCHIMP_TRANSACTIONAL_SEND_URI = "https://mandrillapp.com/api/1.0/messages/send";
        const string MAILCHIMP_TRANSACTIONAL_SEND_TEMPLATE_URI = "https://mandrillapp.com/api/1.0/messages/send-template";

        readonly Params mParams;

        internal static EmailWebTriggerClient BuildFromPayload(string payload, Dictionary<string, string> plasticVariables)
        {
            Params outParams;
            string error;
            if (TryBuildParams(payload, plasticVariables, out outParams, out error))
                return new EmailWebTriggerClient(outParams);

            // TryBuildParams assigns outParams on every path, so the client built here holds a
            // partial Params with AreCorrect false and refuses to send later instead of failing
            // now.
            mLog.Error(error);
            return new EmailWebTriggerClient(outParams);
        }

        EmailWebTriggerClient(Params parameters)
        {
            mParams = parameters;
        }

        void IWebTriggerClient.ExecuteTrigger(
            Dictionary<string, string> environment,
            List<string> inputLines,
            HumanReadableMessage humanReadableMessage)
        {
            // Guards against clients built from a bad payload or configuration; nothing is sent
            // and no exception reaches the caller.
            if (!mParams.AreCorrect)
            {
                mLog.Error("Invalid params to run webtrigger-email");
                return;
            }

            // The endpoint choice must agree with BuildPayload, which also tests TemplateName for
            // emptiness to decide between raw HTML and template content.
            HttpWebRequest request = BuildWebTriggerHttpRequest.BuildRequest(
                string.IsNullOrEmpty(mParams.TemplateName) ?
                    MAILCHIMP_TRANSACTIONAL_SEND_URI :
                    MAILCHIMP_TRANSACTIONAL_SEND_TEMPLATE_URI
                );

            string message = FormatMessage(
                BuildWebTriggerHttpRequest.HumanReadableMessageToString(humanReadableMessage));

            BuildWebTriggerHttpRequest.WriteDataToRequest(
                request,
                JsonConvert.SerializeObject(BuildPayload(mParams, message)));

            try
            {
                // The response body is not read; the response is only disposed, so any status that
                // does not raise WebException counts as success.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return;
                }
            }
            catch (WebException ex)
            {
                // Prefers an exception built from the server's error response; when none can be
                // built, the bare throw keeps the original WebException and its stack trace.
                Exception exWithResponse = BuildWebTriggerHttpRequest.BuildWebResponseException(
                    ex.Response);

                if (exWithResponse == null)
                    throw;

                throw exWithResponse;
            }
        }

        internal static string[] GetEmailsFromPayload(string payload)
        {
            var comaSeparatedEmails = payload.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return comaSeparatedEmails
                .Select(email => email.Trim())
                .Where(email => !string.IsNullOrEmpty(email))
                .ToArray();
        }

        static bool TryBuildParams(
            string payload,
            Dictionary<string, string> plasticVariables,
            out Params parameters,
            out string errorMessage)
        {
            // Params is created before any check so the out parameter is non-null on every return
            // path, which BuildFromPayload relies on.
            parameters = new Params();

            parameters.Emails = GetEmailsFromPayload(payload);

            // A payload of only commas and spaces also ends here, because every entry is removed
            // by the split or the empty filter.
            if (parameters.Emails.Length == 0)
            {
                errorMessage = "Empty list of emails in webtrigger-email payload: ";
                return false;
            }

            // Password(s) - get from configuration
            parameters.ApiKey = GetParameter("api-key", plasticVariables);

            if (string.IsNullOrEmpty(parameters.ApiKey))
            {
                errorMessage = "API key was missing in the configuration.";
                return false;
            }

            parameters.SenderEmail = GetParameter("sender-email", plasticVariables);

            if (string.IsNullOrEmpty(parameters.SenderEmail))
            {
                errorMessage = "Sender email was missing in the configuration.";
                return false;
            }

            // Unlike the API key and sender email, a missing sender name is not an error and falls
            // back to DEFAULT_SENDER_NAME.
            parameters.SenderName = GetParameter("sender-name", plasticVariables);

            if (string.IsNullOrEmpty(parameters.SenderName))
                parameters.SenderName = DEFAULT_SENDER_NAME;

            // Optional: an empty value makes ExecuteTrigger and BuildPayload send plain HTML
            // rather than a template.
            parameters.TemplateName = GetParameter("template-name", plasticVariables);

            errorMessage = string.Empty;
            // AreCorrect becomes true only here, after every required value has been found.
            parameters.AreCorrect = true;
            return true;
        }

        static string GetParameter(string name, Dictionary<string, string> plasticVariables)
        {
            string value;
            // For name "api-key" the looked-up key is "_private_webtrigger-email_api-key"; a
            // missing key yields an empty string rather than null.
            var triggerKey = string.Format("{0}_webtrigger-email_{1}", "_private", name);
            return plasticVariables.TryGetValue(triggerKey, out value) ? value : string.Empty;
        }

        static string FormatMessage(string humanReadableMessage)
        {
            // Carriage returns are dropped and line feeds become <br /> first, so a
            // triple-backtick block spanning lines is one match. It is replaced before the
            // single-backtick link pass, which would otherwise pair its backticks. Example:
            // "a\n```x```" becomes "a<br /><blockquote>x</blockquote>".
            humanReadableMessage = Regex.Replace(
                humanReadableMessage.Replace("\r", "").Replace("\n", "<br />"),
                "```([^`]*)```",
                m => $"<blockquote>{m.Groups[1].Value}</blockquote>");

            humanReadableMessage = Regex.Replace(
                humanReadableMessage,
                "`(plastic://[^`]*)`",
                m => $"<a href=\"{m.Groups[1].Value}\">{m.Groups[1].Value}</a>");

            // Any backtick left unpaired or quoting non-link text is turned into an apostrophe.
            return humanReadableMessage.Replace('`', '\'');
        }

        /// <summary>
        /// In template mode the message goes in the CONTENT global merge variable and html is null;
        /// otherwise it goes in html and the template fields are null.
        /// </summary>
        static Request BuildPayload(Params parameters, string content)
        {
            var useTemplate = !string.IsNullOrEmpty(parameters.TemplateName);

            Request.MessageData.MergeVar[] mergeVars = useTemplate ?
                new Request.MessageData.MergeVar[] {
                    new Request.MessageData.MergeVar {Name = "CONTENT", Content = content} } :
                null;

            // The configured API key is passed through CryptoServices.GetDecryptedPassword only at
            // send time; Params keeps the configured form.
            return new Request
            {
                ApiKey = CryptoServices.GetDecryptedPassword(parameters.ApiKey),
                TemplateName = useTemplate ? parameters.TemplateName : null,
                TemplateContent = useTemplate ? new object[0] : null,
                Message = new Request.MessageData
                {
                    Html = useTemplate ? null : content,
                    Subject = "Unity VCS Trigger notification",
                    FromEmail = parameters.SenderEmail,
                    FromName = parameters.SenderName,
                    To = BuildRecipientsList(parameters.Emails),
                    PreserveRecipients = false,
                    MergeVars = useTemplate ? mergeVars : null,
                }
            };
        }

        /// <summary>
        /// One recipient per address, in payload order.
        /// </summary>
        static Request.MessageData.Recipient[] BuildRecipientsList(string[] emails)
        {
            return emails
                .Select(email => new Request.MessageData.Recipient { Email = email })
                .ToArray();
        }

        /// <summary>
        /// Filled by TryBuildParams; fields after the first failing check stay unset, and
        /// AreCorrect tells ExecuteTrigger whether the rest can be used.
        /// </summary>
        internal class Params
        {
            internal bool AreCorrect;
            internal string ApiKey;
            internal string[] Emails;
            internal string SenderEmail;
            internal string SenderName;
            internal string TemplateName;
        }

        /// <summary>
        /// JSON body of the send call; the properties are internal, and the JsonProperty attributes
        /// are what make Json.NET serialize them under these names.
        /// </summary>
        private class Request
        {
            [JsonProperty("key")]
            internal string ApiKey { get; set; }

            [JsonProperty("template_name")]
            internal string TemplateName { get; set; }

            [JsonProperty("template_content")]
            internal object[] TemplateContent { get; set; }

            [JsonProperty("message")]
            internal MessageData Message { get; set; }

            internal class MessageData
            {
                [JsonProperty("html")]
                internal string Html { get; set; }

                [JsonProperty("subject")]
                internal string Subject { get; set; }

                [JsonProperty("from_email")]
                internal string FromEmail { get; set; }

                [JsonProperty("from_name")]
                internal string FromName { get; set; }

                [JsonProperty("to")]
                internal Recipient[] To { get; set; }

                [JsonProperty("preserve_recipients")]
                internal bool PreserveRecipients { get; set; }

                /// <summary>
                /// Carries the single CONTENT variable in template mode, which is how the formatted
                /// message reaches the template.
                /// </summary>
                [JsonProperty("global_merge_vars")]
                internal MergeVar[] MergeVars { get; set; }

                internal class Recipient
                {
                    [JsonProperty("email")]
                    internal string Email { get; set; }
                }

                internal class MergeVar
                {
                    [JsonProperty("name")]
                    internal string Name { get; set; }

                    [JsonProperty("content")]
                    internal string Content { get; set; }
                }
            }
        }
    }
}
