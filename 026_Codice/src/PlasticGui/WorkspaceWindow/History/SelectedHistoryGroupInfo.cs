/*
 * Summarizes a history selection for HistoryMenuUpdater. It records how many objects are selected,
 * whether they form a usable revision selection, whether the single selected revision is the
 * loaded one, and whether the item is a directory.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    public class SelectedHistoryGroupInfo
    {
        public int SelectedRevisionsCount;
        public bool IsHistoryRevisionSelection;
        public bool IsLoadedHistoryRevisionSelection;
        public bool IsDirectory;

        public static SelectedHistoryGroupInfo BuildFromSelection(
            List<RepObjectInfo> selectedRevisions,
            List<HistoryRevision> selectedHistoryRevisions,
            long loadedRevisionId,
            bool isDirectory)
        {
            // A usable selection is non-empty, has as many history revisions as selected objects,
            // and contains no purged revision.
            bool isHistoryRevisionSelection =
                selectedRevisions.Count > 0  &&
                selectedHistoryRevisions.Count == selectedRevisions.Count &&
                selectedHistoryRevisions.TrueForAll(
                    r => r.DataStatus != HistoryRevision.DataAvailability.Purged);

            // Both conditions together mean exactly one history revision is selected, so index 0
            // is always valid here.
            bool isLoadedHistoryRevisionSelection =
                selectedRevisions.Count == 1 && isHistoryRevisionSelection &&
                loadedRevisionId == selectedHistoryRevisions[0].Id;

            return new SelectedHistoryGroupInfo()
            {
                SelectedRevisionsCount = selectedRevisions.Count,
                IsHistoryRevisionSelection = isHistoryRevisionSelection,
                IsLoadedHistoryRevisionSelection = isLoadedHistoryRevisionSelection,
                IsDirectory = isDirectory
            };
        }
    }
}
