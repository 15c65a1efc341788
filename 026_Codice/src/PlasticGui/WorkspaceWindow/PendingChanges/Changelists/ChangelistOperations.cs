/*
 * Runs changelist commands against a workspace and then refreshes the given view. Creating and
 * editing take data from a creation form and do nothing when its Result is false. Deleting acts
 * only on user-defined changelists. Moving first turns the changes into mount-point entries for
 * the contents command. The refresh is skipped only on the early returns of create and edit;
 * delete and move always refresh, even when nothing changed.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class ChangelistOperations
    {
        public static void CreateNew(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            ChangelistCreationData changelistCreationData)
        {
            // A false Result means no changelist is created and the view is not refreshed.
            if (!changelistCreationData.Result)
                return;

            ChangelistManagementCmdImpl cmd = new ChangelistManagementCmdImpl(null);

            cmd.AddUserDefinedChangelist(
                wkInfo,
                changelistCreationData.ChangelistInfo.Name,
                changelistCreationData.ChangelistInfo.Description,
                changelistCreationData.ChangelistInfo.IsPersistent);

            refreshableView.Refresh();
        }

        public static void Edit(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            ChangeListInfo changelistToEdit,
            ChangelistCreationData changelistCreationData)
        {
            if (!changelistCreationData.Result)
                return;

            bool bEdited = EditChangelist(
                wkInfo,
                changelistToEdit,
                changelistCreationData);

            // EditChangelist returns false when nothing differs, so an unchanged form causes no
            // refresh.
            if (!bEdited)
                return;

            refreshableView.Refresh();
        }

        public static void Delete(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            List<ChangelistNode> changelistNodes)
        {
            ChangelistManagementCmdImpl cmd = new ChangelistManagementCmdImpl(null);

            foreach (ChangelistNode changelistNode in changelistNodes)
            {
                // Changelists of any other type are skipped silently, and the refresh still runs
                // afterwards.
                if (changelistNode.ChangelistInfo.Type != ChangeListType.UserDefined)
                    continue;

                cmd.DeleteUserDefinedChangelist(wkInfo, changelistNode.ChangelistInfo.Name);
            }

            refreshableView.Refresh();
        }

        public static void MoveToChangelist(WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            List<ChangeInfo> changes,
            string targetChangelist)
        {
            var mountPointChanges = new List<MountPointRack>();

            // Each change is added through ChangeListBuilder into a list of MountPointRack
            // entries, which is what the contents command takes in place of raw changes.
            foreach (ChangeInfo change in changes)
                ChangeListBuilder.AddToMountPointChanges(change, mountPointChanges);

            ChangelistContentsCmdImpl cmd = new ChangelistContentsCmdImpl(null);

            cmd.AddToUserDefinedChangelist(
                wkInfo, targetChangelist, mountPointChanges);

            refreshableView.Refresh();
        }

        /// <summary>
        /// Compares name, description and persistence between the existing changelist and the form
        /// data. It issues one edit call per kind of change and returns whether any call ran.
        /// </summary>
        static bool EditChangelist(WorkspaceInfo wkInfo,
            ChangeListInfo changelistToEdit,
            ChangelistCreationData changelistCreationData)
        {
            ChangelistManagementCmdImpl cmd = new ChangelistManagementCmdImpl(null);

            bool bEditName = !changelistToEdit.Name.Equals(
                changelistCreationData.ChangelistInfo.Name);

            bool bEditDescription = !changelistToEdit.Description.Equals(
                changelistCreationData.ChangelistInfo.Description);

            bool bEditPersistency = changelistToEdit.IsPersistent !=
                changelistCreationData.ChangelistInfo.IsPersistent;

            if (!bEditName && !bEditDescription && !bEditPersistency)
                return false;

            // When only persistence changed, a None action with a null value carries just the new
            // persistence setting.
            if (!bEditName && !bEditDescription)
            {
                cmd.EditUserDefinedChangelist(wkInfo,
                    changelistToEdit.Name,
                    EditChangelistAction.None,
                    null,
                    changelistCreationData.ChangelistInfo.IsPersistent
                        ? Persistence.Persistent
                        : Persistence.Volatile);

                return true;
            }

            // Both calls name the changelist by its old name. The description edit must therefore
            // come before the rename, since the old name no longer exists afterwards. Each call
            // also passes the new persistence setting.
            if (bEditDescription)
            {
                cmd.EditUserDefinedChangelist(wkInfo,
                    changelistToEdit.Name,
                    EditChangelistAction.Description,
                    changelistCreationData.ChangelistInfo.Description,
                    changelistCreationData.ChangelistInfo.IsPersistent
                        ? Persistence.Persistent
                        : Persistence.Volatile);
            }

            if (bEditName)
            {
                cmd.EditUserDefinedChangelist(wkInfo,
                    changelistToEdit.Name,
                    EditChangelistAction.Rename,
                    changelistCreationData.ChangelistInfo.Name,
                    changelistCreationData.ChangelistInfo.IsPersistent
                        ? Persistence.Persistent
                        : Persistence.Volatile);
            }

            return true;
        }
    }
}
