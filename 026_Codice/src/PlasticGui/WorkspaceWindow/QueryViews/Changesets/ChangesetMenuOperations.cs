/*
 * Eighteen changeset flags from 1 to 131072, each a distinct power of two, so any set of
 * operations is one int value, combined with bitwise OR and tested with bitwise AND; None is zero
 * and means no operation.
 */
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    [Flags]
    public enum ChangesetMenuOperations
    {
        None = 0,
        DiffChangeset = 1,
        DiffWithAnotherChangeset = 2,
        CreateBranch = 4,
        LabelChangeset = 8,
        NavigateToParent = 16,
        MoveChangeset = 32,
        DeleteChangeset = 64,
        BrowseRepositoryOnChangeset = 128,
        CreateCodeReview = 256,
        SwitchToChangeset = 512,
        MergeChangeset = 1024,
        CherrypickChangeset = 2048,
        SubtractiveCherrypick = 4096,
        MergeToChangeset = 8192,
        RevertToChangeset = 16384,
        DiffSelectedChangesets = 32768,
        SubtractiveIntervalCherrypick = 65536,
        IntervalCherrypick = 131072
    }
}
