/*
 * The calls an issue-tracker extension provides: connect and disconnect, log checkins against
 * tasks, link tasks to changesets, and read tasks by branch, id or assignee.
 */
using System.Collections.Generic;

namespace Codice.Client.IssueTracker
{
    public interface IPlasticIssueTrackerExtension
    {
        string GetExtensionName();

        void Connect();
        void Disconnect();

        bool TestConnection(IssueTrackerConfiguration configuration);

        void LogCheckinResult(
            PlasticChangeset changeset,
            List<PlasticTask> tasks);

        /// <summary>
        /// Takes task ids as plain strings, unlike LogCheckinResult, which takes PlasticTask
        /// objects.
        /// </summary>
        void UpdateLinkedTasksToChangeset(
            PlasticChangeset changeset,
            List<string> tasks);

        PlasticTask GetTaskForBranch(string fullBranchName);

        /// <summary>
        /// Batch form of GetTaskForBranch. It takes a list of full branch names and returns tasks
        /// in a dictionary with string keys.
        /// </summary>
        Dictionary<string, PlasticTask> GetTasksForBranches(
            List<string> fullBranchNames);

        void OpenTaskExternally(string taskId);

        List<PlasticTask> LoadTasks(List<string> taskIds);

        List<PlasticTask> GetPendingTasks();
        List<PlasticTask> GetPendingTasks(string assignee);

        void MarkTaskAsOpen(string taskId, string assignee);
    }
}
