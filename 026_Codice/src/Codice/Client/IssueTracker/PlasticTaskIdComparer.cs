/*
 * Orders tasks by Id with a case-insensitive string comparison. Null tasks sort before any
 * non-null task, and two nulls compare equal.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    public class PlasticTaskIdComparer : IComparer<PlasticTask>
    {
        public int Compare(PlasticTask x, PlasticTask y)
        {
            PlasticTask task1 = x as PlasticTask;
            PlasticTask task2 = y as PlasticTask;

            if (task1 == null)
            {
                if (task2 == null)
                    return 0;

                return -1;
            }

            if (task2 == null)
                return 1;

            // "abc" and "ABC" compare as 0.
            return mStrComparer.Compare(task1.Id, task2.Id);
        }

        /// <summary>
        /// The parameterless CaseInsensitiveComparer compares using the current thread culture.
        /// </summary>
        CaseInsensitiveComparer mStrComparer = new CaseInsensitiveComparer();
    }
}
