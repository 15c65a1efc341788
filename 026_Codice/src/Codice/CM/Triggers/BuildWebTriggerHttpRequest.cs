/*
 * Turns a HumanReadableMessage into a short title and description for web triggers, and builds and
 * reads the HTTP POST that carries them. MessageDetailsList maps each trigger type to a format
 * template plus flags. GetTitle fills the template, GetDescription picks the body, and
 * HumanReadableMessageToString joins them with line breaks. The sending client calls BuildRequest,
 * then WriteDataToRequest, and calls BuildWebResponseException only when the request fails with a
 * WebException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Codice.CM.Common;

namespace Codice.CM.Triggers
{
    internal static class BuildWebTriggerHttpRequest
    {
        /// <summary>
        /// Request timeout in milliseconds, assigned to HttpWebRequest.Timeout in BuildRequest;
        /// 5000 gives five seconds.
        /// </summary>
        internal const int WEB_TRIGGER_TIMEOUT = 5000;

        /// <summary>
        /// Fills {0} in the templates: NEW when the message is sent after the action, NEXT when it
        /// is sent before.
        /// </summary>
        private const string NEW = "New";
        private const string NEXT = "Next";

        /// <summary>
        /// In each template, {0} is New or Next, {1} the item name, {2} the branch and {3} the
        /// repository; GetTitle wraps the last three in backticks. For example, mkbranch after the
        /// action on branch main gives "New branch `main` created". Trigger types missing from this
        /// map get no title and no description.
        /// </summary>
        public static readonly Dictionary<EnumTriggerType, TriggersMessageDetails>
            MessageDetailsList = new Dictionary<EnumTriggerType, TriggersMessageDetails>
        {
            { EnumTriggerType.add,              new TriggersMessageDetails {
                    Message = "{0} checkin and data upload to {2}"
                }                                                               },
            { EnumTriggerType.chattvalue,       new TriggersMessageDetails {
                    Message = "Attribute {1} modified"
                }                                                               },
            { EnumTriggerType.checkin,          new TriggersMessageDetails {
                    Message = "{0} checkin to {2}", NeedsCheckinSection = true
                }                                                               },
            { EnumTriggerType.clientcheckin,    new TriggersMessageDetails {
                    Message = "{0} client-side checkin to {2}", NeedsCheckinSection = true
                }                                                               },
            { EnumTriggerType.clientcheckout,   new TriggersMessageDetails {
                    Message = "Item {1} is checked out"
                }                                                               },
            { EnumTriggerType.editreview,       new TriggersMessageDetails {
                    Message = "{0} comment to the review {1}"
                }                                                               },
            { EnumTriggerType.merge,            new TriggersMessageDetails {
                    Message = "{1} merged with {2}", NeedsCheckinSection = true
                }                                                               },
            { EnumTriggerType.mkatt,            new TriggersMessageDetails {
                    Message = "{0} attribute {1}", IsCreated = true
                }                                                               },
            { EnumTriggerType.mkbranch,         new TriggersMessageDetails {
                    Message = "{0} branch {2}", IsCreated = true
                }                                                               },
            { EnumTriggerType.mklabel,          new TriggersMessageDetails {
                    Message = "{0} label {1}", NeedsCheckinSection = true,
                    IsCreated = true
                }                                                               },
            { EnumTriggerType.mkrep,            new TriggersMessageDetails {
                    Message = "{0} repository {1}", IsCreated = true
                }                                                               },
            { EnumTriggerType.mkreview,         new TriggersMessageDetails {
                    Message = "{0} code review {1}", IsCreated = true
                }                                                               },
            { EnumTriggerType.mkworkspace,      new TriggersMessageDetails {
                    Message = "{0} workspace {1}", NeedsCheckinSection = true,
                    IsCreated = true
                }                                                               },
            { EnumTriggerType.replicationread,  new TriggersMessageDetails {
                    Message = "Replication read operation on {3}"
                }                                                               },
            { EnumTriggerType.replicationwrite, new TriggersMessageDetails {
                    Message = "Replication write operation on {3}"
                }                                                               },
            { EnumTriggerType.rmattribute,      new TriggersMessageDetails {
                    Message = "Attribute {1}", IsDeleted = true
                }                                                               },
            { EnumTriggerType.rmbranch,         new TriggersMessageDetails {
                    Message = "Branch {2}", IsDeleted = true
                }                                                               },
            { EnumTriggerType.rmchangeset,      new TriggersMessageDetails {
                    Message = "Changeset in {2}", IsDeleted = true
                }                                                               },
            { EnumTriggerType.rmlabel,          new TriggersMessageDetails {
                    Message = "Label {1}", IsDeleted = true
                }                                                               },
            { EnumTriggerType.rmrep,            new TriggersMessageDetails {
                    Message = "Repository {1}", IsDeleted = true
                }                                                               },
            { EnumTriggerType.security,         new TriggersMessageDetails {
                    Message = "Permissions have been modified in repository {3}"
                }                                                               },
            { EnumTriggerType.setselector,      new TriggersMessageDetails {
                    Message = "Selector from workspace {1} changed"
                }                                                               },
            { EnumTriggerType.update,           new TriggersMessageDetails {
                    Message = "Workspace {1} updated"
                }                                                               },
        };

        /// <summary>
        /// Passes int.MaxValue as maxSize, so the title is never cut. The link is added only after
        /// the action. For an action that is not in the map, the result is only the line break
        /// (plus the link), because both title and description come out empty or are skipped.
        /// </summary>
        public static string HumanReadableMessageToString(HumanReadableMessage humanReadableMessage)
        {
            string humanReadableMessageString =  GetTitle(humanReadableMessage,
                humanReadableMessage.IsAfterAction ? NEW : NEXT, int.MaxValue);

            humanReadableMessageString += Environment.NewLine;

            if (humanReadableMessage.IsAfterAction &&
                !string.IsNullOrEmpty(humanReadableMessage.PlasticLink))
            {
                humanReadableMessageString += humanReadableMessage.PlasticLink;
                humanReadableMessageString += Environment.NewLine;
            }

            TriggersMessageDetails message;
            // Looks the details up a second time because GetTitle does not hand them back.
            if (!MessageDetailsList.TryGetValue(humanReadableMessage.Action, out message))
                return humanReadableMessageString;

            humanReadableMessageString += GetDescription(humanReadableMessage, message);

            return humanReadableMessageString;
        }

        /// <summary>
        /// maxSize limits the finished title including its suffixes; TruncateHumanReadableMessage
        /// makes the cut.
        /// </summary>
        public static string GetTitle(HumanReadableMessage humanReadableMessage, string newOrNextKey, int maxSize)
        {
            TriggersMessageDetails message;
            if (!MessageDetailsList.TryGetValue(humanReadableMessage.Action, out message))
                return string.Empty;

            // ItemName is wrapped even when it is null or empty, which gives two backticks, while
            // an empty branch or repository becomes an empty string. For example, rmlabel with
            // ItemName v1 gives "Label `v1`", and " deleted" is appended below.
            string title = string.Format(message.Message, newOrNextKey, "`" + humanReadableMessage.ItemName + "`", 
                !string.IsNullOrEmpty(humanReadableMessage.Branch) ? "`" + humanReadableMessage.Branch + "`" : string.Empty, 
                !string.IsNullOrEmpty(humanReadableMessage.Repository) ? "`" + humanReadableMessage.Repository + "`" : string.Empty);

            if (message.IsCreated)
                title += " created";

            if (message.IsDeleted)
                title += " deleted";

            // Attribute messages get extra context. Only a negative Changeset counts as absent, so
            // 0 is still printed. With Branch main and Changeset 12 the title gains " on branch
            // `main` on changeset `12`".
            if (humanReadableMessage.IsAttribute)
            {
                if (!string.IsNullOrEmpty(humanReadableMessage.Branch))
                    title += string.Format(" on branch `{0}`", humanReadableMessage.Branch);

                if (humanReadableMessage.Changeset >= 0)
                    title += string.Format(" on changeset `{0}`", humanReadableMessage.Changeset);

                if (!string.IsNullOrEmpty(humanReadableMessage.Label))
                    title += string.Format(" on label `{0}`", humanReadableMessage.Label);
            }

            return TruncateHumanReadableMessage(title, maxSize);
        }

        /// <summary>
        /// Types with NeedsCheckinSection (checkin, clientcheckin, merge, mklabel, mkworkspace)
        /// give the changeset in backticks followed by the comment, e.g. "`42` fix build". Deleted
        /// types give an empty string. All other types return the comment as is; a null comment
        /// then adds nothing when it is concatenated.
        /// </summary>
        public static string GetDescription(HumanReadableMessage humanReadableMessage, TriggersMessageDetails message)
        {
            string description = string.Empty;

            if (message.NeedsCheckinSection)
            {
                description = "`" + humanReadableMessage.Changeset + "`" + " " + humanReadableMessage.Comment;
                return description;
            }

            if (message.IsDeleted)
                return description;

            description = humanReadableMessage.Comment;

            return description;
        }

        /// <summary>
        /// new Uri throws UriFormatException for a malformed address before any request exists.
        /// Credentials embedded in the address become a Basic header. The body is declared as JSON
        /// and the reply is expected as plain text.
        /// </summary>
        internal static HttpWebRequest BuildRequest(string endPointUri)
        {
            var webrequest = (HttpWebRequest)WebRequest.Create(new Uri(endPointUri));
            AddBasicAuthenticationHeaderFromUri(webrequest);

            webrequest.Accept = "text/plain";
            webrequest.ContentType = "application/json";
            webrequest.Method = "POST";
            webrequest.Timeout = WEB_TRIGGER_TIMEOUT;

            return webrequest;
        }

        private static void AddBasicAuthenticationHeaderFromUri(HttpWebRequest webrequest)
        {
            string userInfo = webrequest.RequestUri.UserInfo;

            // Requires a user and a password separated by a colon; a bare user name adds no
            // header. The userinfo text, e.g. user:pw, is Base64-encoded from its ISO-8859-1 bytes
            // as it stands.
            if (string.IsNullOrEmpty(userInfo) || !userInfo.Contains(":"))
                return;

            var encoded = Convert.ToBase64String(
                Encoding.GetEncoding("ISO-8859-1").GetBytes(userInfo));

            webrequest.Headers.Add("Authorization", "Basic " + encoded);
        }

        internal static void WriteDataToRequest(
            HttpWebRequest request,
            string data)
        {
            // Disposing the writer closes the request stream, which has to happen before
            // GetResponse is called; all headers must already be set by BuildRequest.
            // StreamWriter's default encoding is UTF-8 without a byte order mark.
            using (var stream = new StreamWriter(request.GetRequestStream()))
            {
                stream.Write(data);
            }
        }

        /// <summary>
        /// Takes ownership of the response and disposes it. It returns null when there is no
        /// response, as when none arrived, or when there is no stream, so the caller can rethrow
        /// the original error. Otherwise the whole body becomes the message of a plain Exception.
        /// </summary>
        internal static Exception BuildWebResponseException(WebResponse webResponse)
        {
            if (webResponse == null)
                return null;

            using (WebResponse response = webResponse)
            {
                Stream data = response.GetResponseStream();

                if (data == null)
                    return null;

                using (var reader = new StreamReader(data))
                {
                    return new Exception(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Turns null into an empty string and returns text of at most maxSize characters
        /// unchanged.
        /// </summary>
        internal static string TruncateHumanReadableMessage(string humanReadableMessage, int maxSize)
        {
            if (humanReadableMessage == null)
                return string.Empty;

            if (humanReadableMessage.Length <= maxSize)
                return humanReadableMessage;

            // A message ending in a ``` code fence keeps its first maxSize - 20 characters and is
            // closed with a line break, "...", another line break and a new fence, so the fence
            // stays balanced. With maxSize 100 that is 80 characters plus 8 or 10 for the ending,
            // depending on the newline length. A maxSize below 20 makes Substring throw
            // ArgumentOutOfRangeException here.
            if (humanReadableMessage.EndsWith("```"))
            {
                return string.Format("{0}{1}...{1}```",
                    humanReadableMessage.Substring(0, maxSize - 20), Environment.NewLine);
            }

            // Otherwise the text is cut at maxSize with no marker added.
            return humanReadableMessage.Substring(0, maxSize);
        }
    }
}
