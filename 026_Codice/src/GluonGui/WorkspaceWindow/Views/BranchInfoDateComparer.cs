/*
 * Orders BranchInfo objects newest first by LocalTimeStamp, with nulls before any branch.
 * Comparing y to x reverses the usual ascending order.
 */
using System.Collections;

using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views
{
    public class BranchInfoDateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            // A non-null argument that is not a BranchInfo throws InvalidCastException.
            BranchInfo xBranchInfo = (BranchInfo)x;
            BranchInfo yBranchInfo = (BranchInfo)y;

            System.DateTime xDate = xBranchInfo.LocalTimeStamp;
            System.DateTime yDate = yBranchInfo.LocalTimeStamp;
            return yDate.CompareTo(xDate);
        }
    }
}
