/*
 * Six change categories as plain values, numbered zero to five in declared order.
 */
namespace PlasticGui.WorkspaceWindow.Diff
{
    public enum ChangeCategoryType
    {
        Merged,
        Changed,
        Added,
        Moved,
        Deleted,
        FSProtection
    }
}
