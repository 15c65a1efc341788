/*
 * Pulls a task id out of a branch path, HTML-encodes and decodes text, joins task ids with commas,
 * and checks a server reply for an expected version line. Task-id extraction is a chain of steps:
 * keep the text after the last slash, check the prefix ignoring case, strip the prefix, and, for
 * the numeric form, parse the rest as an integer.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

namespace Codice.Client.Common
{
    public class ExtensionServices
    {
        /// <summary>
        /// Returns -1 when the prefix does not match or the rest is not an integer. For example,
        /// "/main/SCM123" with prefix "scm" gives "SCM123", then "123", then 123, while "/main/scm"
        /// gives an empty id and so -1.
        /// </summary>
        public static int GetTaskNumberFromFullBranchName(
            string fullBranchName, string branchPrefix)
        {
            int taskNumber;

            string taskIdFromBranch =
                GetTaskIdFromFullBranchName(fullBranchName, branchPrefix);

            if (!Int32.TryParse(taskIdFromBranch, out taskNumber))
                return -1;

            return taskNumber;
        }

        public static string GetTaskIdFromFullBranchName(
            string fullBranchName, string branchPrefix)
        {
            string branchName =
                GetBranchNameFromFullBranchName(fullBranchName);

            // The prefix check has to come first, because the Substring call below needs the name
            // to be longer than the prefix.
            if (HasIncorrectPrefix(branchName, branchPrefix))
                return string.Empty;

            return branchName.Substring(branchPrefix.Length);
        }

        public static string GetBranchNameFromFullBranchName(string fullBranchName)
        {
            // A name with no slash is returned whole, so "task7" stays "task7" and "/main/task7"
            // yields "task7".
            int lastSlashIndex = fullBranchName.LastIndexOf("/");

            if (lastSlashIndex < 0)
                return fullBranchName;

            return fullBranchName.Substring(lastSlashIndex + 1);
        }

        public static string DecodeHTMLSpecialChars(string text)
        {
            StringWriter writer = new StringWriter();

            // HtmlDecode writes into the writer, and the finally block closes the writer even when
            // decoding throws.
            try
            {
                HttpUtility.HtmlDecode(text, writer);
                return writer.ToString();
            }
            finally
            {
                writer.Close();
            }
        }

        public static string EncodeURL(string URL)
        {
            return URLUtils.Get().EscapeUrl(URL);
        }

        public static string EncodeHTMLSpecialChars(string text)
        {
            StringWriter writer = new StringWriter();

            try
            {
                HttpUtility.HtmlEncode(text, writer);
                return writer.ToString();
            }
            finally
            {
                writer.Close();
            }
        }

        public static string ConcatTaskIds(List<string> ids)
        {
            return string.Join(TASK_SEPARATOR, ids.ToArray());
        }

        public static string ConcatTaskIds(List<int> ids)
        {
            // The separator is added only between items, so [1, 2, 3] becomes "1,2,3" and an empty
            // list gives an empty string.
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < ids.Count; i++)
            {
                builder.Append(ids[i]);
                if (i < ids.Count - 1)
                    builder.Append(TASK_SEPARATOR);
            }

            return builder.ToString();
        }

        public static bool IsValidReturnString(string returnString, string requiredVersion)
        {
            // Returns false when the reply is null or lacks the version marker. Otherwise the
            // first line after the marker must equal requiredVersion exactly or this throws, and a
            // second line starting with "Unexisting user: " is thrown as the exception message.
            string configServerVersion = GetConfigServerVersion(returnString);

            if (string.IsNullOrEmpty(configServerVersion))
                return false;

            string[] lines = configServerVersion.Split('\n');

            if (lines[0] != requiredVersion)
            {
                throw new Exception(
                    string.Format("Unexpected version: {0} (expected {1})",
                    lines[0], requiredVersion));
            }

            if ((lines.Length > 1) && lines[1].StartsWith("Unexisting user: "))
                throw new Exception(lines[1]);

            return true;
        }

        static string GetConfigServerVersion(string response)
        {
            if (response == null)
                return null;

            if (response.IndexOf(PLASTIC_VERSION_STRING) == -1)
                return null;

            // Skips the marker's length from the start of the reply and trims the rest, so the
            // first line is the text that directly follows the marker.
            return response.Substring(PLASTIC_VERSION_STRING.Length).Trim();
        }

        static bool HasIncorrectPrefix(string branchName, string branchPrefix)
        {
            // An equal length counts as incorrect, which keeps the task id from ever being empty.
            // Both sides are lowercased before comparing.
            return (branchName.Length <= branchPrefix.Length)
                || !branchName.ToLower().StartsWith(branchPrefix.ToLower());
        }

        const string TASK_SEPARATOR = ",";
        const string PLASTIC_VERSION_STRING = "Unity VCS version:";
    }
}
