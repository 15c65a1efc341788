/*
 * Persists one free-text comment per workspace GUID in a plain text file, so a comment typed for a
 * workspace's pending changes can be read back later. Reads go through a static dictionary that is
 * loaded from the file on first use and then kept in memory. Each save changes that dictionary and
 * rewrites the whole file from it. For each workspace, the file holds a header line "[wk:<guid>]"
 * followed by the comment's lines. SetConfigFile changes where later loads and saves go, while
 * LoadFromConfigFile replaces the cached dictionary from any path without changing where saves are
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui
{
    public static class PendingChangesCommentsStorage
    {
        private const string COMMENT_HEADER_START_SEPARATOR = "[wk:";
        private const string COMMENT_HEADER_END_SEPARATOR = "]";
        private const string COMMENTS_CONFIG_FILE = "pendingchangescomments.conf";
        /// <summary>
        /// Null until the first successful load, and left null when a read fails, so the next
        /// access tries the file again.
        /// </summary>
        private static Dictionary<string, string> mPendingChangesComments = null;

        /// <summary>
        /// Filled lazily by GetConfigFile unless SetConfigFile set it first.
        /// </summary>
        private static string mConfigFilePath;
        private static ILog mLog
            = LogManager.GetLogger("PedingChangesCommentsConfig");

        public static void SaveComment(Guid wkGuid, string comment)
        {
            Dictionary<string, string> comments = GetComments();

            // When the file could not be read, the new comment is dropped here and nothing is
            // written.
            if (comments == null)
                return;

            // The key is the GUID's default string form, the same form GetComment looks up;
            // setting by index replaces any earlier comment for that workspace.
            comments[wkGuid.ToString()] = comment;

            Save(comments);
        }

        public static string GetComment(Guid wkGuid)
        {
            Dictionary<string, string> comments = GetComments();

            string result;
            // A missing key and a failed load both give an empty string, so callers see no
            // difference between them.
            if (comments != null && comments.TryGetValue(wkGuid.ToString(), out result))
            {
                return result;
            }

            return string.Empty;
        }

        static void Save(Dictionary<string, string> comments)
        {
            if (comments == null)
                return;

            // Failures are only logged; the cached dictionary keeps the new comment even when the
            // write fails.
            try
            {
                File.WriteAllText(
                    GetConfigFile(),
                    SerializeCheckinComments(comments));
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "An error occurred while saving pending changes comments: {0}",
                    e.Message);
                mLog.DebugFormat("Stack trace {0}: ", e.StackTrace);
            }
        }

        static Dictionary<string, string> GetComments()
        {
            if (mPendingChangesComments == null)
                mPendingChangesComments = LoadComments(GetConfigFile());

            return mPendingChangesComments;
        }

        static Dictionary<string, string> LoadComments(
            string configFile)
        {
            // A missing file counts as having no comments: an empty dictionary is returned and
            // cached, and the first save creates the file.
            if (!File.Exists(configFile))
            {
                return new Dictionary<string, string>();
            }

            try
            {
                // A read failure gives null, so nothing is cached and the file is not rewritten
                // until a later read succeeds.
                return DeserializeComments(File.ReadAllLines(configFile));
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "An error occurred while saving pending changes comments: {0}",
                    e.Message);
                mLog.DebugFormat("Stack trace {0}: ", e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the dictionary from file lines: lines before the first header are skipped, each
        /// header starts a new key, and body lines are gathered until the next header or the end.
        /// Example: "[wk:a]", "fix", "bug", "[wk:b]" give a = "fix" + NewLine + "bug" and b = "".
        /// </summary>
        static Dictionary<string, string> DeserializeComments(
            string[] commentsConfig)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            bool bFoundHeader = false;
            string currentCommentKey = null;
            // Each body line is appended after a newline, so the text always starts with one; the
            // Trim when storing removes it, along with any leading or trailing blank lines and
            // spaces.
            string commentBuilder = string.Empty;

            foreach (string line in commentsConfig)
            {
                if (!bFoundHeader && !IsConfigHeader(line))
                    continue;

                if (!bFoundHeader)
                {
                    currentCommentKey = GetKeyFromHeader(line);

                    bFoundHeader = true;
                    continue;
                }

                if (IsConfigHeader(line))
                {
                    // A key that appears under two headers keeps the comment from its last header.
                    result[currentCommentKey] =
                        commentBuilder.Trim();

                    commentBuilder = string.Empty;
                    currentCommentKey = GetKeyFromHeader(line);
                    continue;
                }

                commentBuilder += Environment.NewLine + line;
            }

            // Stores the last comment, which has no header after it to trigger the store; with no
            // header at all the result stays empty.
            if (bFoundHeader)
            {
                result[currentCommentKey] = commentBuilder.Trim();
            }

            return result;
        }

        /// <summary>
        /// Writes each pair as the header line, a newline, the comment and another newline: key "a"
        /// with comment "fix" becomes "[wk:a]", NewLine, "fix", NewLine. Line breaks inside a
        /// comment are kept, and DeserializeComments reads them back as body lines.
        /// </summary>
        static string SerializeCheckinComments(
            Dictionary<string, string> checkinComments)
        {
            StringBuilder commentsBuilder = new StringBuilder();

            foreach (KeyValuePair<string, string> commentsPair in checkinComments)
            {
                commentsBuilder.AppendFormat("{0}{1}{2}{3}{4}{3}",
                    COMMENT_HEADER_START_SEPARATOR,
                    commentsPair.Key,
                    COMMENT_HEADER_END_SEPARATOR,
                    Environment.NewLine,
                    commentsPair.Value);
            }

            return commentsBuilder.ToString();
        }

        /// <summary>
        /// Only lines that both start with "[wk:" and end with "]" count as headers; all other
        /// lines are body text.
        /// </summary>
        static bool IsConfigHeader(string line)
        {
            return line.StartsWith(COMMENT_HEADER_START_SEPARATOR)
                && line.EndsWith(COMMENT_HEADER_END_SEPARATOR);
        }

        /// <summary>
        /// Strips the trailing "]" and then the leading "[wk:": "[wk:abc]" has length 8, Remove(7)
        /// gives "[wk:abc", and Substring(4) gives "abc".
        /// </summary>
        static string GetKeyFromHeader(string line)
        {
            return line.Remove(
                    line.Length - COMMENT_HEADER_END_SEPARATOR.Length)
                .Substring(COMMENT_HEADER_START_SEPARATOR.Length);
        }

        static string GetConfigFile()
        {
            // Once a path is set it is reused; ConfigFileLocation is asked only while the path is
            // null or empty.
            if (!string.IsNullOrEmpty(mConfigFilePath))
                return mConfigFilePath;

            mConfigFilePath = ConfigFileLocation.GetConfigFilePath(
                COMMENTS_CONFIG_FILE);

            return mConfigFilePath;
        }

        /// <summary>
        /// Changes only the path; an already cached dictionary is kept and goes to the new path on
        /// the next save.
        /// </summary>
        public static void SetConfigFile(string configFilePath)
        {
            mConfigFilePath = configFilePath;
        }

        /// <summary>
        /// A read error stores null here, which makes the next access reload from GetConfigFile's
        /// path; saves still go to GetConfigFile's path, not to configFilePath.
        /// </summary>
        public static void LoadFromConfigFile(string configFilePath)
        {
            mPendingChangesComments = LoadComments(configFilePath);
        }
    }
}
