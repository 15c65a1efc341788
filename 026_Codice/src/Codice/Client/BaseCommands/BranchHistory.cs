using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A branch and the merge links of its history, as the server gives them.
    /// </summary>
    public class BranchHistory
    {
        public BranchHistory(BranchInfo branch, List<MergeLink> mergeLinks)
        {
            Branch = branch;
            MergeLinks = mergeLinks;
        }

        public readonly BranchInfo Branch;
        public readonly List<MergeLink> MergeLinks;
    }
}
