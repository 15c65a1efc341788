/*
 * Carries the menu labels and the enabled filter operations that FilterMenuUpdater computes for a
 * selection.
 */
namespace PlasticGui.WorkspaceWindow.Items
{
    public class FilterMenuActions
    {
        public FilterMenuOperations Operations = FilterMenuOperations.None;
        public string FilterByName;
        public string FilterByExtension;
        public string FilterByFullPath;
        public string IgnoredTitle;
        public string CloakedTitle;
        public string HiddenChangesTitle;
    }
}
