/*
 * Contract for the Gluon incoming changes menu: one method returns information on the selected
 * group, and each of the other five carries the name of one IncomingChangesMenuOperations flag.
 */
namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public interface IIncomingChangesViewMenuOperations
    {
        SelectedIncomingChangesGroupInfo GetSelectedIncomingChangesGroupInfo();

        void MergeContributors();

        void MergeKeepingSourceChanges();

        void MergeKeepingWorkspaceChanges();

        void DiffYoursWithIncoming();

        void DiffIncomingChanges();
    }
}
