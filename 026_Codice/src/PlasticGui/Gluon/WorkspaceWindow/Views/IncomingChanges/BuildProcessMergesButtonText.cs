/*
 * Picks the incoming-changes action button caption: "update workspace" for an empty tree, and
 * "resolve conflicts" when the only category is conflicted or any checked change is conflicted.
 * Otherwise it falls back to update.
 */
using PlasticGui;


namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public static class BuildProcessMergesButtonText
    {
        public static string Get(IncomingChangesTree incomingChangesTree)
        {
            if (incomingChangesTree.IsEmpty())
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdateWorkspace);
            }

            // A tree holding only the conflicted category gets the resolve caption even when none
            // of its changes are checked.
            if (incomingChangesTree.GetNodes().Count == 1 &&
                incomingChangesTree.GetNodes()[0].CategoryType == IncomingChangeCategory.Type.Conflicted)
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.ResolveConflictsButton);
            }

            if (CheckedIncomingChanges.HasConflicts(incomingChangesTree))
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.ResolveConflictsButton);
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.UpdateWorkspace);
        }
    }
}
