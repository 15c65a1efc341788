using System;
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Orders pending changes by path, using the source path for moves; on equal paths: deletions,
    /// moves, additions, then content changes.
    /// </summary>
    public class FastUpdateChangesPathComparer : IComparer<Difference>
    {
        public int Compare(Difference diff1, Difference diff2)
        {
            if (ReferenceEquals(diff1, diff2))
                return 0;

            // In case of a change we want first the directories and then the files
            // (this way if a directory and some files are to be deleted we delete 
            // the files first and then the directory).
            string diffPath1 = GetPath(diff1);
            string diffPath2 = GetPath(diff2);

            // Path order decides first; the status ranking below only breaks ties between entries
            // on the same path.
            int result = mPathComparer.Compare(diffPath1, diffPath2);

            if (result != 0)
                return result;

            // Changed is checked before Deleted so that two Changed entries on one path both
            // return 1; the comparison is then not antisymmetric for that pair.
            if (diff1.Status == Difference.DiffNodeStatus.Changed)
                return 1;

            if (diff2.Status == Difference.DiffNodeStatus.Changed)
                return -1;

            if (diff1.Status == Difference.DiffNodeStatus.Deleted)
                return -1;

            if (diff2.Status == Difference.DiffNodeStatus.Deleted)
                return 1;

            if (diff1.Status == Difference.DiffNodeStatus.Moved)
                return -1;

            if (diff2.Status == Difference.DiffNodeStatus.Moved)
                return 1;

            if (diff1.Status == Difference.DiffNodeStatus.Added)
                return -1;

            if (diff2.Status == Difference.DiffNodeStatus.Added)
                return 1;

            // That should never happen, but just in case return the path comparison
            return result;
        }

        string GetPath(Difference diff)
        {
            // A move sorts by its source path, so it lands next to the deletions of its old
            // location.
            if (diff.Status == Difference.DiffNodeStatus.Moved)
                return ((DiffMoved ) diff).SrcPath;

            return diff.Path;
        }

        System.StringComparer mPathComparer = PathHelper.GetPathSorter();
    }
}
