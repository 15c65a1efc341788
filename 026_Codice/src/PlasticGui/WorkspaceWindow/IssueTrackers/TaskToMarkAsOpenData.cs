/*
 * Holds the extension, task ID and issue tracker user that are needed to mark one task as open.
 * Values are set only through the constructor.
 */
using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public class TaskToMarkAsOpenData
    {
        internal IPlasticIssueTrackerExtension Extension;
        internal string TaskId;
        internal string IssueTrackerUser;

        public TaskToMarkAsOpenData(
            IPlasticIssueTrackerExtension extension,
            string taskId,
            string issueTrackerUser)
        {
            Extension = extension;
            TaskId = taskId;
            IssueTrackerUser = issueTrackerUser;
        }
    }
}
