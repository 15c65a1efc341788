/*
 * Sorts subtrees by cm path in reverse order of the given comparer by negating its result, so a
 * path sorts ahead of any shorter path that is its prefix.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal class SubTreeInfoPathReverseComparer : IComparer<SubtreeInfo>
    {
        public SubTreeInfoPathReverseComparer(StringComparer pathComparer)
        {
            mPathComparer = pathComparer;
        }

        public int Compare(SubtreeInfo x, SubtreeInfo y)
        {
            return -mPathComparer.Compare(x.CmPath, y.CmPath);
        }

        StringComparer mPathComparer;
    }
}
