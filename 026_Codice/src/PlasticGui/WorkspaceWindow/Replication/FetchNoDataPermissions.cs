/*
 * Returns true when the user of seid is already an administrator on server or can be made one, and
 * false only when both attempts fail.
 */
#region

using Codice.CM.Common;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class FetchNoDataPermissions
    {
        public static bool EnsureFetchNoDataPermissions(SEID seid, string server)
        {
            if (AdministratorActions.IsUserAdministrator(seid, server))
                return true;

            if (AdministratorActions.TryToMakeUserAdmin(seid, server))
                return true;

            return false;
        }
    }
}
