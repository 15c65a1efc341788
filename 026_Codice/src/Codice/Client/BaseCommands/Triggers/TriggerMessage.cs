/*
 * Builds the HumanReadableMessage values that describe client trigger events: update, check-in,
 * checkout, set selector and workspace creation. Each factory sets the action type, the author,
 * whether the event is the before or after phase and the fields that event carries. Server fields
 * get a display name from GetPrettyServerName. The remaining helpers wrap a comment in a fenced
 * block and build a changeset link.
 */
using System;
using System.Linq;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using CmSelectorManager = Codice.CM.WorkspaceServer.SelectorManager;

namespace Codice.Client.BaseCommands.Triggers
{
    internal static class TriggerMessage
    {
        /// <summary>
        /// The before phase of an update. Changeset holds the source changeset and
        /// DestinationChangeset holds the target.
        /// </summary>
        internal static HumanReadableMessage ForBeforeUpdate(
            RepositoryInfo repInfo,
            string path,
            long srcCsetId,
            long dstCsetId,
            string user)
        {
            return new HumanReadableMessage
            {
                Action = EnumTriggerType.update,
                Author = user,
                Changeset = srcCsetId,
                DestinationChangeset = dstCsetId,
                Repository = repInfo.Name,
                Server = GetPrettyServerName(repInfo.Server, repInfo.Name),
                IsAfterAction = false,
            };
        }

        /// <summary>
        /// Like ForBeforeUpdate, but marked as the after phase, and ItemName carries the workspace
        /// name.
        /// </summary>
        internal static HumanReadableMessage ForAfterUpdate(
            RepositoryInfo repInfo,
            string path,
            long srcCsetId,
            long dstCsetId,
            string user,
            string workspaceName)
        {
            return new HumanReadableMessage
            {
                Action = EnumTriggerType.update,
                Author = user,
                Changeset = srcCsetId,
                DestinationChangeset = dstCsetId,
                Repository = repInfo.Name,
                Server = GetPrettyServerName(repInfo.Server, repInfo.Name),
                IsAfterAction = true,
                ItemName = workspaceName,
            };
        }

        /// <summary>
        /// When result is null, Changeset is 0 and the link is empty, so no link is built for a
        /// changeset that has no id.
        /// </summary>
        internal static HumanReadableMessage ForCheckIn(
            EnumTriggerEventType eventtype,
            string comment,
            CheckinResult result,
            RepositoryInfo repInfo,
            string user,
            string branchName)
        {
            return new HumanReadableMessage
            {
                Action = EnumTriggerType.clientcheckin,
                Author = user,
                Comment = comment,
                Changeset = (result == null) ? 0 : result.LastCreatedChangesetId,
                Repository = repInfo.Name,
                Server = GetPrettyServerName(repInfo.Server, repInfo.Name),
                IsAfterAction = eventtype == EnumTriggerEventType.after,
                PlasticLink = (result == null) ? string.Empty :
                    GenerateChangesetLink(repInfo.Server, repInfo.Name, result.LastCreatedChangesetId),
                Branch = branchName,
            };
        }

        /// <summary>
        /// ItemName lists the paths one per line; for example, ["a", "b"] becomes "a", a newline,
        /// then "b".
        /// </summary>
        internal static HumanReadableMessage ForCheckOut(
            EnumTriggerEventType eventtype,
            string comment,
            System.Collections.Generic.IList<string> paths,
            RepositorySpec repSpec,
            string user)
        {
            return new HumanReadableMessage
            {
                Action = EnumTriggerType.clientcheckout,
                Author = user,
                Comment = comment,
                Repository = repSpec.Name,
                ItemName = string.Join(Environment.NewLine, paths.Cast<string>().ToArray()),
                Server = GetPrettyServerName(repSpec.Server, repSpec.Name),
                IsAfterAction = eventtype == EnumTriggerEventType.after,
            };
        }

        /// <summary>
        /// Shows the name of the first parsed selector. Any exception, such as a parse failure or
        /// an empty Selectors list, falls back to the raw selector text. No repository or server is
        /// set.
        /// </summary>
        internal static HumanReadableMessage ForSetSelector(
            EnumTriggerEventType eventtype,
            string selector,
            string user)
        {
            string selectorText = string.Empty;
            try
            {
                WorkspaceSelector workspaceSelector = CmSelectorManager
                    .ParseSelector(selector);
                selectorText = workspaceSelector.Selectors[0].name;
            }
            catch (Exception)
            {
                selectorText = selector;
            }

            return new HumanReadableMessage
            {
                Action = EnumTriggerType.setselector,
                Author = user,
                ItemName = selectorText,
                IsAfterAction = eventtype == EnumTriggerEventType.after,
            };
        }

        internal static HumanReadableMessage ForCreateWorkspace(
            EnumTriggerEventType eventtype,
            WorkspaceInfo wkInfo,
            string user,
            string repName,
            string server)
        {
            // An empty repository name leaves the raw server string in Server. Otherwise Server
            // holds "repo@prettyServer"; for example, "code" and "host:8087" give "code@" followed
            // by the display name of host:8087. A null repName is not equal to string.Empty, so it
            // takes the formatted branch.
            string repSpec = repName == string.Empty ?
                server : string.Format("{0}@{1}", repName, GetPrettyServerName(server, repName));

            return new HumanReadableMessage
            {
                Action = EnumTriggerType.mkworkspace,
                Author = user,
                Comment = wkInfo.ClientPath,
                Repository = repName,
                ItemName = wkInfo.Name,
                Server = repSpec,
                IsAfterAction = eventtype == EnumTriggerEventType.after,
            };
        }

        internal static HumanReadableMessage ForCreateDynamicWorkspace(
            EnumTriggerEventType eventType,
            WorkspaceInfo wkInfo,
            string user,
            string repName,
            string server)
        {
            string repSpec = repName == string.Empty ?
                server : string.Format("{0}@{1}", repName, GetPrettyServerName(server, repName));

            // Fills the same fields as ForCreateWorkspace with the same action type, so these
            // fields alone do not tell a dynamic workspace apart.
            return new HumanReadableMessage
            {
                Action = EnumTriggerType.mkworkspace,
                Author = user,
                Comment = wkInfo.ClientPath,
                Repository = repName,
                ItemName = wkInfo.Name,
                Server = repSpec,
                IsAfterAction = eventType == EnumTriggerEventType.after,
            };
        }

        /// <summary>
        /// Wraps both values in a temporary spec because GetServer.FromRepositorySpec works from a
        /// spec, not from a bare server string.
        /// </summary>
        internal static string GetPrettyServerName(string serverName, string repoName)
        {
            var repositorySpec = new RepositorySpec
            {
                Server = serverName,
                Name = repoName,
            };

            return GetServer.FromRepositorySpec(repositorySpec);
        }

        /// <summary>
        /// Returns the pattern unchanged when the comment is null or empty. Otherwise, for pattern
        /// "P" and comment "c", the result is "P", newline, "```", newline, "c", newline, "```".
        /// </summary>
        internal static string ConcatCommentIfNotEmpty(string pattern, string comment)
        {
            if (string.IsNullOrEmpty(comment))
                return pattern;

            return string.Format("{0}{1}```{1}{2}{1}```", pattern, System.Environment.NewLine, comment);
        }

        /// <summary>
        /// Only the changeset id is set on the ChangesetInfo, and null is passed as the second
        /// argument to GetDiffPlasticLink.From.
        /// </summary>
        internal static string GenerateChangesetLink(
            string serverName,
            string repoName,
            long changesetId)
        {
            var repositorySpec = new RepositorySpec
            {
                Server = serverName,
                Name = repoName,
            };

            var cset = new ChangesetInfo
            {
                ChangesetId = changesetId,
            };

            return GetDiffPlasticLink.From(repositorySpec, null, cset);
        }
    }
}
