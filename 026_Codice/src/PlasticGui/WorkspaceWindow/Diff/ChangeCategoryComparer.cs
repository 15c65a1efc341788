/*
 * Orders categories by ascending ChangeCategoryType value; a null compared with a non-null gives
 * 1, and two nulls give 0.
 */
using System;
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Diff
{
    class ChangeCategoryComparer : IComparer<ChangeCategory>
    {
        public int Compare(ChangeCategory x, ChangeCategory y)
        {
            if (x == null || y == null)
                return (object)x == (object)y ? 0 : 1;

            return (int)x.Type - (int)y.Type;
        }
    }
}
