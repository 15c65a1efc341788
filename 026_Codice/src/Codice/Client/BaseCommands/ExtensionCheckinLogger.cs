using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells the issue tracker extension about a check-in: the created changeset (resolved from
    /// its spec), with the items of the checked-in tree as "/path" and their status (Added,
    /// Deleted, MovedDst..., or Changed for a file with new content; directories on the way that
    /// did not change are left out) and the changesets of the checked-in xlinks as children, is
    /// logged against the linked tasks. A failure does not undo the check-in: it is logged and
    /// returned as the error message.
    /// </summary>
    internal class ExtensionCheckinLogger
    {
        internal ExtensionCheckinLogger(
            IssueTrackerExtension issueTracker,
            OperationExtensionResult result,
            string comment,
            List<PlasticTask> linkedTasks)
        {
            mIssueTracker = issueTracker;
            mResult = result;
            mComment = comment;
            mLinkedTasks = linkedTasks;
        }

        internal void WriteCheckinLog(out string errorMessage)
        {
            errorMessage = null;

            try
            {
                PlasticChangeset changeset = BuildChangeset(mResult, mComment);

                mIssueTracker.Extension.LogCheckinResult(
                    changeset, mLinkedTasks ?? new List<PlasticTask>());
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("The issue tracker could not log the check-in: {0}", ex.Message);
                mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                errorMessage = ex.Message;
            }
        }

        static PlasticChangeset BuildChangeset(OperationExtensionResult result, string comment)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            ChangesetSpec csetSpec = specGenerator.GenChangesetSpec(false, result.ChangesetId);

            SpecResolver specResolver = new SpecResolver();
            RepositoryInfo repInfo = specResolver.GetRepInfo(csetSpec.repSpec);
            ChangesetInfo csetInfo = specResolver.ResolveChangesetSpec(csetSpec);

            PlasticChangeset changeset = new PlasticChangeset();
            changeset.Guid = csetInfo.GUID;
            changeset.Id = csetInfo.ChangesetId;
            changeset.PrevCsetId = csetInfo.ParentId;
            changeset.Repository = repInfo.Name;
            changeset.RepositoryServer = repInfo.Server;
            changeset.Date = csetInfo.LocalTimeStamp;
            changeset.Comment = comment ?? string.Empty;
            changeset.Items = GetItems(result.ChangedTree).ToArray();

            foreach (OperationExtensionResult child in result.Children)
                changeset.Children.Add(BuildChangeset(child, comment));

            return changeset;
        }

        static List<PlasticItem> GetItems(TreeNode changedTree)
        {
            List<PlasticItem> result = new List<PlasticItem>();

            if (changedTree == null || !changedTree.HasChildren)
                return result;

            foreach (TreeNode child in changedTree.Children)
                AddItems(child, string.Empty, result);

            return result;
        }

        static void AddItems(TreeNode node, string parentPath, List<PlasticItem> result)
        {
            string path = parentPath + "/" + node.Name;

            ChangedNode changed = node as ChangedNode;

            if (changed != null && changed.Status != TreeNodeStatus.Normal)
                result.Add(new PlasticItem(path, changed.Status.ToString()));
            else if (changed != null && !changed.IsDirectory())
                result.Add(new PlasticItem(path, CHANGED_STATUS));

            if (!node.HasChildren)
                return;

            foreach (TreeNode child in node.Children)
                AddItems(child, path, result);
        }

        readonly IssueTrackerExtension mIssueTracker;
        readonly OperationExtensionResult mResult;
        readonly string mComment;
        readonly List<PlasticTask> mLinkedTasks;

        // A file in the tree with no add/delete/move status was checked in with new content.
        const string CHANGED_STATUS = "Changed";

        static readonly ILog mLog = LogManager.GetLogger("IssueTracker");
    }
}
