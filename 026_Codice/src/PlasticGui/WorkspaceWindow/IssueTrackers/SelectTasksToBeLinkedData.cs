/*
 * Carries the outcome of choosing tasks to link: Result, whether to mark the tasks open, and the
 * chosen tasks. The second constructor leaves Result at its default of false.
 */
using System.Collections.Generic;

using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public class SelectTasksToBeLinkedData
    {
        public bool Result;
        public bool MarkAsOpen;
        public List<PlasticTask> LinkedTasks;

        public SelectTasksToBeLinkedData()
        {
            Result = false;
        }

        public SelectTasksToBeLinkedData(List<PlasticTask> linkedTasks, bool markAsOpen)
        {
            MarkAsOpen = markAsOpen;
            LinkedTasks = linkedTasks;
        }
    }
}
