/*
 * Thirteen kinds of merge, cherry pick and subtractive merge as plain values numbered from zero in
 * declared order, not flags, so a variable holds one kind.
 */
namespace PlasticGui.WorkspaceWindow.Merge
{
    public enum EnumMergeType
    {
        IncomingMerge,
        ChangesetMerge,
        ChangesetCherryPick,
        CherrypickSubtractiveMerge,
        IntervalCherrypickSubtractiveMerge,
        ChangesetIntervalCherryPick,
        ChangesetMergeTo,
        BranchLabelMerge,
        BranchCherryPick,
        BranchMergeTo,
        LabelMerge,
        LabelMergeTo,
        OverlappedMerge
    }
}
