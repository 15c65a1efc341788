using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Selects branches by Guid, plus the branches related to them as the flags say.
    /// </summary>
    public class BrExLayoutFilter
    {
        public BrExLayoutFilter(List<Guid> branches, RelatedBranchFlags relatedBranches)
        {
            Branches = branches;
            RelatedBranches = relatedBranches;
        }

        public List<Guid> Branches { get; private set; }
        public RelatedBranchFlags RelatedBranches { get; private set; }
    }
}
