/*
 * Sixteen branch flags from 1 to 32768, each a distinct power of two, so any set combines into one
 * value tested with bitwise AND; None is zero.
 */
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    [Flags]
    public enum BranchMenuOperations
    {
        None = 0,
        Delete = 1,
        FilterSelected = 2,
        CreateBranch = 4,
        CreateTopLevelBranch = 8,
        DiffBranch = 16,
        DiffWithAnotherBranch = 32,
        ViewChangesets = 64,
        Rename = 128,
        Replicate = 256,
        NavigateToBase = 512,
        CreateCodeReview = 1024,
        ViewPermissions = 2048,
        SwitchToBranch = 4096,
        MergeBranch = 8192,
        CherryPickBranch = 16384,
        MergeToBranch = 32768
    }
}
