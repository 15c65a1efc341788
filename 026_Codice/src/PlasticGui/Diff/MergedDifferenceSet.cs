/*
 * Per-merge-link group of diff entries split by kind of change. DiffViewDifferencesSet creates one
 * for each link id and repository spec, keeping the first branch name it was given.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Diff
{
    public class MergedDifferenceSet
    {
        public LinkRealizationInfo Link;
        public RepositorySpec RepSpec;
        public string BranchName;

        public List<DiffViewEntry> MergeAdded = new List<DiffViewEntry>();
        public List<DiffViewEntry> MergeChanged = new List<DiffViewEntry>();
        public List<DiffViewEntry> Merged = new List<DiffViewEntry>();
        public List<DiffViewEntry> MergeMoved = new List<DiffViewEntry>();
        public List<DiffViewEntry> MergeDeleted = new List<DiffViewEntry>();
    }
}
