/*
 * Orders tasks for a list view by the column whose localized header was passed in. Null tasks sort
 * first. The ID column compares IDs numerically when both parse as long, and as case-insensitive
 * invariant text otherwise. The title and assignee columns compare their text case-insensitively
 * and break ties by ID, while any other key reports every pair as equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public class PlasticTaskViewComparer : IComparer<PlasticTask>
    {
        public PlasticTaskViewComparer(string key)
        {
            mKey = key;
        }

        public int Compare(PlasticTask x, PlasticTask y)
        {
            // Two nulls are equal, and a null sorts before any task.
            if (x == null && y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.TaskIdColumn))
            {
                return mPlasticTaskIdComparer.Compare(x, y);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.TaskTitleColumn)
                || mKey == PlasticLocalization.GetString(PlasticLocalization.Name.AssigneeColumn))
            {
                int compareResult = mTextComparer.Compare(
                    PlasticTaskView.GetColumnText(x, mKey),
                    PlasticTaskView.GetColumnText(y, mKey));

                // Equal titles or assignees fall back to ID order, so tied rows keep a fixed
                // sequence.
                if (compareResult == 0)
                    return mPlasticTaskIdComparer.Compare(x, y);

                return compareResult;
            }

            return 0;
        }

        static IComparer<PlasticTask> mPlasticTaskIdComparer = new PlasticTaskIdComparer();
        static IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);

        string mKey;

        class PlasticTaskIdComparer : IComparer<PlasticTask>
        {
            public int Compare(PlasticTask x, PlasticTask y)
            {
                long xLong;
                long yLong;

                // Both IDs must parse: with IDs "9" and "10" the numeric comparer is used, while
                // an ID such as "ABC-9" sends both IDs to the text comparer.
                if (long.TryParse(x.Id, out xLong) &&
                    long.TryParse(y.Id, out yLong))
                    return mNumericComparer.Compare(xLong, yLong);

                return mTextComparer.Compare(x.Id, y.Id);
            }

            static IComparer mNumericComparer = new PositiveLongComparer();
        }
    }
}
