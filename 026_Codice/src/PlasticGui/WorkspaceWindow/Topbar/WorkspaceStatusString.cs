/*
 * Turns a workspace's selector information into display text and into a Data snapshot for the top
 * bar. Get and GetTitle fill localized templates directly, while GetSelectorData splits the
 * selector's repository spec at the "@" separator into repository name and server and substitutes
 * "unknown" for missing values. Selector lookup failures are logged and replaced by
 * SelectorInformation.Empty, so that exception does not reach callers.
 */
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public static class WorkspaceStatusString
    {
        public const string Separator = "@";

        /// <summary>
        /// The object name is lowercased for this status text but kept as is in GetTitle.
        /// </summary>
        public static string Get(WorkspaceInfo wkInfo)
        {
            SelectorInformation selectorUserInformation = GetSelectorUserInformation(wkInfo);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.StatusInfo,
                selectorUserInformation.GetObjectName().ToLower(),
                selectorUserInformation.GetObjectSpec(),
                selectorUserInformation.RepSpec);
        }

        public static string GetTitle(WorkspaceInfo wkInfo)
        {
            SelectorInformation selectorUserInformation = GetSelectorUserInformation(wkInfo);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MainWindowTitle,
                wkInfo.Name,
                wkInfo.ClientPath,
                selectorUserInformation.GetObjectName(),
                selectorUserInformation.GetObjectSpec(),
                selectorUserInformation.RepSpec);
        }

        /// <summary>
        /// Immutable snapshot built by BuildUnknown or GetSelectorData; its kind flags decide which
        /// API call fetches the object's comment.
        /// </summary>
        public class Data
        {
            public Data(
                string objectName,
                string objectSpec,
                string repositoryName,
                string server,
                string workspaceName,
                string workspacePath,
                bool isChangeset,
                bool isShelve,
                bool isLabel,
                bool isBranch)
            {
                ObjectName = objectName;
                ObjectSpec = objectSpec;
                RepositoryName = repositoryName;
                Server = server;
                WorkspaceName = workspaceName;
                WorkspacePath = workspacePath;
                IsChangeset = isChangeset;
                IsShelve = isShelve;
                IsLabel = isLabel;
                IsBranch = isBranch;
            }

            /// <summary>
            /// Every selector field becomes "unknown" and every kind flag false; the workspace name
            /// and path are kept when wkInfo is not null.
            /// </summary>
            public static Data BuildUnknown(WorkspaceInfo wkInfo)
            {
                return new Data(
                   UNKNOWN, UNKNOWN, UNKNOWN, UNKNOWN,
                   wkInfo != null ? wkInfo.Name : UNKNOWN,
                   wkInfo != null ? wkInfo.ClientPath : UNKNOWN,
                   false, false, false, false);
            }

            public readonly string ObjectName;
            public readonly string ObjectSpec;
            public readonly string RepositoryName;
            public readonly string Server;
            public readonly string WorkspaceName;
            public readonly string WorkspacePath;
            public readonly bool IsChangeset;
            public readonly bool IsShelve;
            public readonly bool IsLabel;
            public readonly bool IsBranch;
        }

        /// <summary>
        /// An empty object name or spec becomes "unknown", and temporary workspaces get a null
        /// path.
        /// </summary>
        public static Data GetSelectorData(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return Data.BuildUnknown(wkInfo);

            SelectorInformation selectorUserInformation = GetSelectorUserInformation(wkInfo);

            string objectName = selectorUserInformation.GetObjectName();
            string objectSpec = selectorUserInformation.GetObjectSpec();

            return new Data(string.IsNullOrEmpty(objectName) ? UNKNOWN : objectName,
                string.IsNullOrEmpty(objectSpec) ? UNKNOWN : objectSpec,
                GetRepositoryName(selectorUserInformation.RepSpec),
                GetServer(selectorUserInformation.RepSpec),
                wkInfo.Name,
                wkInfo.IsTemporary ? null : wkInfo.ClientPath,
                selectorUserInformation.IsChangeset,
                selectorUserInformation.IsShelve,
                selectorUserInformation.IsLabel,
                selectorUserInformation.IsBranch);
        }

        /// <summary>
        /// Any exception from the selector query is logged and replaced by
        /// SelectorInformation.Empty.
        /// </summary>
        static SelectorInformation GetSelectorUserInformation(WorkspaceInfo wkInfo)
        {
            try
            {
                return Plastic.API.GetSelectorUserInformation(wkInfo);
            }
            catch (System.Exception ex)
            {
                mLog.Error("Error loading selector user information: " + ex.Message);
                return SelectorInformation.Empty;
            }
        }

        /// <summary>
        /// Example: "myrepo@myserver:8087" gives "myrepo"; only the first "@" splits, so "a@b@c"
        /// gives "a".
        /// </summary>
        static string GetRepositoryName(string repSpec)
        {
            if (string.IsNullOrEmpty(repSpec))
                return UNKNOWN;

            int iIndex = repSpec.IndexOf(Separator, System.StringComparison.Ordinal);

            // If the repSpec has only repName and not serverName, return only repName
            if (iIndex == -1)
                return repSpec;

            return repSpec.Remove(iIndex);
        }

        /// <summary>
        /// Example: "myrepo@myserver:8087" gives "myserver:8087", the text after the first "@".
        /// </summary>
        static string GetServer(string repSpec)
        {
            if (string.IsNullOrEmpty(repSpec))
                return UNKNOWN;

            int iIndex = repSpec.IndexOf(Separator, System.StringComparison.Ordinal);

            // If the repSpec has only repName and not serverName,
            // return the default server of the client configuration
            if (iIndex == -1)
                return Plastic.ConfigAPI.GetClientConfServer();

            return repSpec.Substring(iIndex + 1);
        }

        /// <summary>
        /// Shown wherever a value could not be determined.
        /// </summary>
        const string UNKNOWN = "unknown";

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceStatusString");
    }
}
