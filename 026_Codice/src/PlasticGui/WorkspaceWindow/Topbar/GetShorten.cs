/*
 * Shortens texts for topbar display. Comments are truncated with the full text kept as a tooltip,
 * workspace paths become "parent<sep>name" cut toward 50 characters, branch names keep their last
 * segment, and server names lose the ssl prefix, domain and port. Path, object and server
 * shortening log any exception and return the input unchanged.
 */
using System;
using System.IO;
using System.Net;

using PlasticGui.WorkspaceWindow.Topbar;

using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public static class GetShorten
    {
        public static CommentText Comment(
            string comment,
            int maxLen)
        {
            CommentText result = new CommentText();
            if (string.IsNullOrEmpty(comment))
            {
                // Empty comments get a localized placeholder and no tooltip.
                result.Text = PlasticLocalization.GetString(PlasticLocalization.Name.NoCommentSet);
                return result;
            }

            string formattedComment = CommentFormatter.GetFormattedComment(comment);

            // The length check applies to the formatted comment, not the raw input.
            if (formattedComment.Length <= maxLen)
            {
                result.Text = formattedComment;
                return result;
            }

            // For example, with maxLen 10 and a 15-character comment, the text is its first 10
            // characters plus "...", and the tooltip holds all 15.
            result.Text = formattedComment.Substring(0, maxLen) + "...";
            result.Tooltip = formattedComment;
            return result;
        }

        public static string WorkspacePath(string wkPath)
        {
            if (string.IsNullOrEmpty(wkPath))
                return null;

            try
            {
                // Only the parent folder name and the last name are kept. A root path has no
                // parent, so GetParent returns null, the access throws, and the catch returns
                // wkPath.
                string parentName = Directory.GetParent(wkPath).Name;
                string name = Path.GetFileName(wkPath);

                int desiredLength = 50;
                int desiredParentNameMinLength = 7;
                string contractedSuffix = "...";

                int initParentDirLength = parentName.Length;
                int initDirLength = name.Length;

                int initLength = initParentDirLength + initDirLength;
                if (initLength <= desiredLength)
                    return GetWorkspacePath(parentName, name);

                // Parent 20 and name 40 give 10 to cut, all from the parent, so the parent shows
                // "..." and its last 10 characters. Parent 10 and name 60 give 20 to cut: 3 from
                // the parent, leaving its last 7, and 17 from the name, which keeps its first 43
                // plus "...". The parent never drops below 7 characters.
                int amountToContract = initLength - desiredLength;

                int amountToContractFromParent = Math.Min(
                    Math.Max(0, initParentDirLength - desiredParentNameMinLength),
                    amountToContract);

                int amountToContractFromDir = amountToContract - amountToContractFromParent;

                // The "..." and the separator are added on top, so the result can run a few
                // characters past 50.
                string thisDirName = contractedSuffix +
                    parentName.Substring(amountToContractFromParent);

                if (amountToContractFromDir == 0)
                    return GetWorkspacePath(thisDirName, name);

                string dirName = name.Substring(0,
                    initDirLength - amountToContractFromDir) + contractedSuffix;

                return GetWorkspacePath(thisDirName, dirName);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred shorting workspace path: {0}", ex.Message);
                mLog.DebugFormat("Stack trace {0}: ", ex.StackTrace);

                return wkPath;
            }
        }

        static string GetWorkspacePath(string parentDirName, string dirName)
        {
            return string.Format(
                "{0}{1}{2}", parentDirName, Path.DirectorySeparatorChar, dirName);
        }

        public static string ObjectName(string objectName, string objectType)
        {
            try
            {
                // The type is compared with the localized "Branch" label, so callers must pass the
                // localized type name.
                if (objectType != PlasticLocalization.GetString(PlasticLocalization.Name.Branch))
                    return objectName;

                return BranchName(objectName);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred shorting object name: {0}", ex.Message);
                mLog.DebugFormat("Stack trace {0}: ", ex.StackTrace);

                return objectName;
            }
        }

        public static string BranchName(string brName)
        {
            // For example, "/main/task001" gives "task001", and a name without "/" is returned
            // unchanged.
            int lastSlashIdx = brName.LastIndexOf('/');
            if (lastSlashIdx == -1)
                return brName;

            return brName.Substring(lastSlashIdx + 1);
        }

        public static string ServerName(string serverName)
        {
            try
            {
                // Replace removes every occurrence of the prefix, not only the leading one.
                if (serverName.StartsWith(SSL_PROTOCOL))
                    serverName = serverName.Replace(SSL_PROTOCOL, string.Empty);

                // Names containing "@" are returned whole, apart from the ssl prefix removed
                // above.
                if (serverName.Contains("@"))
                    return serverName;

                int lastColonIdx = serverName.LastIndexOf(':');

                if (lastColonIdx == -1)
                    return serverName;

                string serverNameWithoutPort = serverName.Substring(0, lastColonIdx);

                IPAddress validIpAddress;
                // An IP literal keeps its port, because cutting the address would leave nothing
                // readable.
                if (IPAddress.TryParse(serverNameWithoutPort, out validIpAddress))
                    return serverName;

                int idxOfFirstDot = serverNameWithoutPort.IndexOf('.');

                if (idxOfFirstDot == -1)
                    return serverNameWithoutPort;

                // For example, "host.sub.domain:8087" gives "host", and "host:8087" gives "host"
                // through the no-dot check above.
                return serverNameWithoutPort.Substring(0, idxOfFirstDot);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred shorting server name: {0}", ex.Message);
                mLog.DebugFormat("Stack trace {0}: ", ex.StackTrace);

                return serverName;
            }
        }

        const string SSL_PROTOCOL = "ssl://";

        static ILog mLog = LogManager.GetLogger("GetShorten");

        /// <summary>
        /// Tooltip stays null unless the comment was truncated.
        /// </summary>
        public class CommentText
        {
            public string Text = null;
            public string Tooltip = null;
        }
    }
}
