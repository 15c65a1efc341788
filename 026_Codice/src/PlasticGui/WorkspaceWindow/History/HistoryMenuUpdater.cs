/*
 * Maps a history selection summary to the menu operations it allows. One revision allows open,
 * open in a new window, save-as and, unless it is the loaded revision or a directory, revert. Two
 * revisions allow only a diff between them. Any other count allows nothing.
 */
namespace PlasticGui.WorkspaceWindow.History
{
    public static class HistoryMenuUpdater
    {
        public static HistoryMenuOperations GetAvailableMenuOperations(SelectedHistoryGroupInfo info)
        {
            // Anything that is not a valid revision selection, or an empty one, gets no
            // operations. This also makes the later IsHistoryRevisionSelection checks always true.
            if (!info.IsHistoryRevisionSelection ||
                info.SelectedRevisionsCount == 0)
            {
                return HistoryMenuOperations.None;
            }

            HistoryMenuOperations operations = HistoryMenuOperations.None;

            if (info.IsHistoryRevisionSelection && info.SelectedRevisionsCount == 1)
                operations |= HistoryMenuOperations.OpenRevision | HistoryMenuOperations.OpenRevisionInNewWindow;

            if (info.IsHistoryRevisionSelection && info.SelectedRevisionsCount == 2)
                operations |= HistoryMenuOperations.DiffWithOtherRevision;

            if (info.SelectedRevisionsCount == 1)
                operations |= HistoryMenuOperations.SaveRevisionAs;

            if (info.IsHistoryRevisionSelection && info.SelectedRevisionsCount == 1 &&
                !info.IsLoadedHistoryRevisionSelection &&
                !info.IsDirectory)
                operations |= HistoryMenuOperations.RevertToRevision;

            return operations;
        }
    }
}
