/*
 * Flags, each a separate bit, that combine to choose which related branches a layout filter adds
 * to its own.
 */
using System;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    [Flags]
    public enum RelatedBranchFlags
    {
        None = 0,
        IncludeParentBranches = 0x1,
        IncludeChildBranches = 0x2,
        IncludeMergeSourceBranches = 0x4,
        IncludeMergeDestinationBranches = 0x8,
        IncludePendingMerges = 0x10
    }
}
