/*
 * Converts between task lists and their IDs held as one string. Output joins IDs with ", ", while
 * parsing splits on ',' and trims each part, so "12, 15" gives "12" and "15" and a joined string
 * parses back to the same IDs.
 */
using System.Collections.Generic;

using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public static class TaskIdParser
    {
        public static string GetTasksString(List<PlasticTask> tasks)
        {
            if (tasks.Count == 0)
                return string.Empty;

            return string.Join(TASK_ID_HUMAN_READABLE_SEPARATOR, GetTaskIdList(tasks).ToArray());
        }

        public static List<string> GetParsedTaskIds(string tasksString)
        {
            // An empty input yields a list holding one empty string, because splitting an empty
            // string returns one element.
            string[] originalTaskIds = tasksString.Split(TASK_ID_SEPARATOR);

            List<string> result = new List<string>();
            foreach (string originalTaskId in originalTaskIds)
                result.Add(originalTaskId.Trim());

            return result;
        }

        internal static List<string> GetTaskIdList(List<PlasticTask> tasks)
        {
            List<string> result = new List<string>();

            foreach (PlasticTask task in tasks)
                result.Add(task.Id);

            return result;
        }

        const char TASK_ID_SEPARATOR = ',';
        static readonly string TASK_ID_HUMAN_READABLE_SEPARATOR =
            string.Concat(TASK_ID_SEPARATOR, " ");
    }
}
