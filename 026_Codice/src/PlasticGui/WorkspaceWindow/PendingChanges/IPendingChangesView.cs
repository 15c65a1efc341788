using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// The pending changes view as the operations on it see it; the GUI implements it.
    /// </summary>
    public interface IPendingChangesView
    {
        void SetDefaultComment(string defaultComment);
        void ClearComments();
        void CleanLinkedTasks();
        void CleanCheckedElements(List<ChangeInfo> checkedChanges);
        void ClearChangesToCheck(List<string> changesToCheck);

        /// <summary>
        /// Asks the user whether the operation may go on with the dependencies of the selected
        /// changes included.
        /// </summary>
        bool IncludeDependencies(
            IList<ChangeDependencies<ChangeInfo>> changesDependencies,
            string operation);

        SearchMatchesData AskForMatches(string changePath);
    }
}
