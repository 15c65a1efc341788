/*
 * Keeps a list of task ids packed into one string with ";" between them. AddTask and RemoveTask
 * each split the string with GetTaskList, change the list, and join it again with GetTaskString,
 * so a list left empty comes back as an empty string. ContainsTask splits the string the same way
 * before it looks for an id.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    // RTask Attribute is a collection of tasks separated in just one string
    // This class manages that list, adding or removing tasks
    internal class AttributeTaskManager
    {
        private const string SEPARATOR = ";";

        private AttributeTaskManager() { }

        internal static string AddTask(string attval, IList taskids)
        {
            List<string> taskList = GetTaskList(attval);

            foreach (string taskID in taskids)
            {
                // An id already in the list is skipped, so adding "7" to "3;7" returns "3;7".
                if (!taskList.Contains(taskID))
                    taskList.Add(taskID);
            }

            return GetTaskString(taskList);
        }

        internal static string RemoveTask(string attval, IList taskids)
        {
            List<string> taskList = GetTaskList(attval);

            foreach (string taskID in taskids)
            {
                if (taskList.Contains(taskID))
                    taskList.Remove(taskID);
            }

            return GetTaskString(taskList);
        }

        internal static List<string> GetTaskList(string attval)
        {
            if (attval == null || attval == String.Empty)
                return new List<string>();

            // Empty pieces are kept, so "a;;b" gives three entries, one of them empty.
            return new List<string>(attval.Split(SEPARATOR.ToCharArray()));
        }

        internal static bool ContainsTask(string attval, string taskid)
        {
            if (attval == null || attval == String.Empty)
                return false;

            return GetTaskList(attval).Contains(taskid);
        }

        static string GetTaskString(List<string> tasks)
        {
            if (tasks == null || tasks.Count == 0)
                return string.Empty;

            return String.Join(SEPARATOR, tasks.ToArray());
        }
    }
}
