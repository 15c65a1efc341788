/*
 * Pairs a changelist with a Result flag; both constructors start Result as false, and the
 * parameterless one leaves ChangelistInfo null until assigned.
 */
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistCreationData
    {
        public bool Result;
        public ChangeListInfo ChangelistInfo;

        public ChangelistCreationData()
        {
            Result = false;
        }

        public ChangelistCreationData(ChangeListInfo changelistinfo)
        {
            Result = false;
            ChangelistInfo = changelistinfo;
        }
    }
}
