/*
 * Every operation starts from the changeset spec or task id and works through the server's
 * attribute handler for the repository. LinkTask and UnlinkTask add or remove one attribute
 * realization per task. GetTaskList reads the changeset's realizations back and strips the prefix,
 * and GetChangesetList runs a find query on one attribute. The same prefix must be used across
 * calls, since both written and read names are built from it. No state is kept between calls; each
 * public method gets its handlers from CmConnection.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Links changesets to tasks of an issue tracker through attributes: task "123" with the
    /// prefix "scm" is the attribute "scm123" set on the changeset, with the task id as its value.
    /// The attribute is created the first time a task is linked. With bUpdateExtension, the issue
    /// tracker extension configured for the workspace (if any) is told the changeset's linked
    /// tasks after the change.
    /// </summary>
    public class LinkTaskCmdImpl : CmdImpl
    {
        public LinkTaskCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// Each element of tasks must be a string, since foreach casts it. With prefix "scm" and
        /// tasks "12" and "15", attributes scm12 and scm15 are found or created, and both are set
        /// on the changeset.
        /// </summary>
        public void LinkTask(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string changesetSpec,
            IList tasks,
            string attPrefix,
            bool bUpdateExtension)
        {
            // The changeset is resolved once and its Id is used for every task in the list.
            ChangesetInfo csetInfo = ResolveChangeset(repInfo, changesetSpec);
            IAttributeHandler attributeHandler =
                CmConnection.Get().GetAttributeHandler(repInfo.Server);

            foreach (string task in tasks)
            {
                AttributeInfo attribute = GetOrCreateAttribute(
                    attributeHandler, repInfo, attPrefix + task);

                // The changeset id goes in a one-element array and the task id is the attribute
                // value, so the value alone tells which task it is.
                attributeHandler.AddAttributesToObjects(
                    repInfo.Id, attribute.Id,
                    new LongArray(new long[] { csetInfo.Id }),
                    new string[] { task });
            }

            // The extension is told once, after all tasks of the list are processed.
            if (bUpdateExtension)
                UpdateExtension(globalConfig, wkInfo, repInfo, csetInfo, attPrefix);
        }

        /// <summary>
        /// A task that is not linked is skipped.
        /// </summary>
        public void UnlinkTask(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string changesetSpec,
            IList tasks,
            string attPrefix,
            bool bUpdateExtension)
        {
            ChangesetInfo csetInfo = ResolveChangeset(repInfo, changesetSpec);
            IAttributeHandler attributeHandler =
                CmConnection.Get().GetAttributeHandler(repInfo.Server);

            foreach (string task in tasks)
            {
                // Only looked up, never created: a task whose attribute doesn't exist can't be
                // linked, so it is skipped.
                AttributeInfo attribute = attributeHandler.GetAttributeInfoByName(
                    repInfo.Id, attPrefix + task);

                if (attribute == null)
                    continue;

                // Takes the changeset id and the attribute id; the attribute itself is not deleted
                // here.
                attributeHandler.DeleteAttributeFromObject(
                    repInfo.Id, csetInfo.Id, attribute.Id);
            }

            // UnlinkTask takes no config parameter, so the extension lookup uses
            // GlobalConfig.Instance.
            if (bUpdateExtension)
                UpdateExtension(GlobalConfig.Instance, wkInfo, repInfo, csetInfo, attPrefix);
        }

        /// <summary>
        /// The ids of the tasks linked to the changeset, as strings.
        /// </summary>
        public IList GetTaskList(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string changesetSpec,
            string attPrefix)
        {
            ChangesetInfo csetInfo = ResolveChangeset(repInfo, changesetSpec);

            return GetLinkedTasks(repInfo, csetInfo, attPrefix);
        }

        /// <summary>
        /// The changesets (ChangesetInfo) linked to the task; none when the task's attribute does
        /// not exist yet.
        /// </summary>
        public IList GetChangesetList(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string taskId,
            string attPrefix)
        {
            string attributeName = attPrefix + taskId;

            AttributeInfo attribute = CmConnection.Get().GetAttributeHandler(repInfo.Server).
                GetAttributeInfoByName(repInfo.Id, attributeName);

            if (attribute == null)
                return new ArrayList();

            // Single quotes in the name are doubled so they stay inside the quoted literal: prefix
            // "scm" and task "o'k" query attribute = 'scmo''k'.
            QueryResult result = new FindQueryCmdImpl(wkInfo, mCmdNotifier, null).FindQuery(
                repInfo, string.Format(
                    "find changeset where attribute = '{0}'",
                    attributeName.Replace("'", "''")));

            // Any missing or empty level of the result gives an empty list; otherwise the first
            // element of Result is returned.
            if (result == null || result.Result == null || result.Result.Length == 0 ||
                result.Result[0] == null)
                return new ArrayList();

            return result.Result[0];
        }

        static List<string> GetLinkedTasks(
            RepositoryInfo repInfo, ChangesetInfo csetInfo, string attPrefix)
        {
            // Asks for all attribute realizations of the one changeset; the loop keeps those whose
            // name carries the prefix.
            IList realizations = CmConnection.Get().GetAttributeHandler(repInfo.Server).
                GetAttributeRealizationForObjects(repInfo.Id, new ArrayList() { csetInfo.Id });

            List<string> result = new List<string>();

            if (realizations == null)
                return result;

            foreach (AttributeRealizationInfo realization in realizations)
            {
                string name = realization.AttributeName;

                // With prefix "scm", scm123 yields task 123, while an attribute named exactly scm,
                // or one without the prefix, is skipped. An empty prefix keeps every non-empty
                // attribute name.
                if (name == null || !name.StartsWith(attPrefix) || name.Length == attPrefix.Length)
                    continue;

                result.Add(name.Substring(attPrefix.Length));
            }

            return result;
        }

        static AttributeInfo GetOrCreateAttribute(
            IAttributeHandler attributeHandler, RepositoryInfo repInfo, string name)
        {
            // Reused when it exists, so linking a second changeset to the same task creates no new
            // attribute.
            AttributeInfo result = attributeHandler.GetAttributeInfoByName(repInfo.Id, name);

            if (result != null)
                return result;

            AttributeInfo newAttribute = new AttributeInfo();
            newAttribute.Name = name;
            newAttribute.Comment = string.Empty;

            // A new attribute has the full prefixed name and an empty comment; the one the handler
            // returns is used, for its Id.
            return attributeHandler.CreateAttribute(repInfo.Id, newAttribute);
        }

        static ChangesetInfo ResolveChangeset(RepositoryInfo repInfo, string changesetSpec)
        {
            SpecGenerator specGenerator = new SpecGenerator(repInfo);
            SpecResolver specResolver = new SpecResolver(repInfo);

            ChangesetInfo result = specResolver.ResolveChangesetSpec(
                specGenerator.GenChangesetSpec(false, changesetSpec));

            // An unresolved spec goes to ExceptIncorrectSpec with the text as the caller gave it.
            if (result == null)
                specGenerator.ExceptIncorrectSpec(changesetSpec);

            return result;
        }

        static void UpdateExtension(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            ChangesetInfo csetInfo,
            string attPrefix)
        {
            // Without a workspace there is no client path to find the extension by, so nothing is
            // sent.
            if (wkInfo == null)
                return;

            IssueTrackerExtension issueTracker =
                IssueTrackerExtensionCache.GetIssueTracker(globalConfig, wkInfo.ClientPath);

            // No extension configured for the workspace, or one not loaded, means there is nothing
            // to update.
            if (issueTracker == null || issueTracker.Extension == null)
                return;

            // The extension gets its own changeset description built from the resolved changeset;
            // a null comment is sent as empty text.
            PlasticChangeset changeset = new PlasticChangeset();
            changeset.Guid = csetInfo.GUID;
            changeset.Id = csetInfo.ChangesetId;
            changeset.PrevCsetId = csetInfo.ParentId;
            changeset.Repository = repInfo.Name;
            changeset.RepositoryServer = repInfo.Server;
            changeset.Date = csetInfo.LocalTimeStamp;
            changeset.Comment = csetInfo.Comment == null ? string.Empty : csetInfo.Comment;

            // Disconnect is in finally, so the connection opened here is closed even when the
            // update throws.
            issueTracker.Extension.Connect();
            try
            {
                // The task list is read back from the server after the change, so the extension
                // receives every task now linked, not only those of this call.
                issueTracker.Extension.UpdateLinkedTasksToChangeset(
                    changeset, GetLinkedTasks(repInfo, csetInfo, attPrefix));
            }
            finally
            {
                issueTracker.Extension.Disconnect();
            }
        }
    }
}
