/*
 * Sorts changes by path with the PathHelper path sorter. For changes on the same path, deletions
 * come first, then other changes, then moves, and additions and private items come last. For
 * example, a deletion and an addition of the same file sort as the deletion, then the addition.
 * Identical references compare equal, as do two changes on one path that carry none of the ranked
 * flags.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    class ChangesPathComparer : IComparer<ChangeInfo>
    {
        public int Compare(ChangeInfo x, ChangeInfo y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            int pathCompare = pathComparer.Compare(x.Path, y.Path);

            if (pathCompare != 0)
                return pathCompare;

            if (ChangeTypesOperator.ContainsAny(x.ChangeTypes,
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                return -1;
            }

            if (ChangeTypesOperator.ContainsAny(y.ChangeTypes,
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                return 1;
            }

            if (ChangeTypesOperator.ContainsAny(x.ChangeTypes,
                ChangeTypes.Private | ChangeTypes.Added))
            {
                return 1;
            }

            if (ChangeTypesOperator.ContainsAny(y.ChangeTypes,
                ChangeTypes.Private | ChangeTypes.Added))
            {
                return -1;
            }

            if (ChangeTypesOperator.ContainsAny(x.ChangeTypes,
                ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                return 1;
            }

            if (ChangeTypesOperator.ContainsAny(y.ChangeTypes,
                ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                return -1;
            }

            return pathCompare;
        }

        /// <summary>
        /// Decides the primary order; the change-type checks run only when this sorter reports
        /// equal paths.
        /// </summary>
        StringComparer pathComparer = PathHelper.GetPathSorter();
    }
}
