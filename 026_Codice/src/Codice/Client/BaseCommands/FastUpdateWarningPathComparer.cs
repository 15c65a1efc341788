using System;
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Orders fast-update warnings with the same rules as the change comparer: path first, source
    /// path for moves, then delete, move, add, change.
    /// </summary>
    public class FastUpdateWarningPathComparer : IComparer<FastUpdateWarning>
    {
        public int Compare(FastUpdateWarning warning1, FastUpdateWarning warning2)
        {
            if (ReferenceEquals(warning1, warning2))
                return 0;

            // In case of a change we want first the directories and then the files
            // (this way if a directory and some files are to be deleted we delete 
            // the files first and then the directory).
            string path1 = GetPath(warning1);
            string path2 = GetPath(warning2);

            int result = mPathComparer.Compare(path1, path2);

            if (result != 0)
                return result;

            // When both warnings are Change, this returns 1 both ways round, so the result is not
            // antisymmetric for that pair.
            if (warning1.Operation == FastUpdateWarningOperation.Change)
                return 1;

            if (warning2.Operation == FastUpdateWarningOperation.Change)
                return -1;

            if (warning1.Operation == FastUpdateWarningOperation.Delete)
                return -1;

            if (warning2.Operation == FastUpdateWarningOperation.Delete)
                return 1;

            if (warning1.Operation == FastUpdateWarningOperation.Move)
                return -1;

            if (warning2.Operation == FastUpdateWarningOperation.Move)
                return 1;

            if (warning1.Operation == FastUpdateWarningOperation.Add)
                return -1;

            if (warning2.Operation == FastUpdateWarningOperation.Add)
                return 1;

            // That should never happen, but just in case return the path comparison
            return result;
        }

        string GetPath(FastUpdateWarning warning)
        {
            // The cast throws if a warning marked Move is not a FastUpdateMovedWarning.
            if (warning.Operation == FastUpdateWarningOperation.Move)
                return ((FastUpdateMovedWarning) warning).SrcPath;

            return warning.Path;
        }

        System.StringComparer mPathComparer = PathHelper.GetPathSorter();
    }
}
