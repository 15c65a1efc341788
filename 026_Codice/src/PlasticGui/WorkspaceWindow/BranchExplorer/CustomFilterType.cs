/*
 * Kinds of branch explorer custom filter: selected, selected and related, or pending merges of the
 * selected.
 */
namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public enum CustomFilterType
    {
        Selected,
        SelectedAndRelated,
        PendingMergesSelected
    }
}
