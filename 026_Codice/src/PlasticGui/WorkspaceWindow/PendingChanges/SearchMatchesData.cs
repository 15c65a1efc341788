/*
 * Holds the chosen match and whether the search should go on.
 */
using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class SearchMatchesData
    {
        public ChangeInfo SelectedChange;
        public bool Result;
    }
}
