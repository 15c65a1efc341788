/*
 * Manages a workspace's user-defined changelists. Each method opens a ChangeListStorage built from
 * the WorkspaceInfo, loads what it needs, checks it and writes the result back. Delete and edit
 * first load the list by name and reject built-in lists. New names are checked against the
 * reserved names. Listing prints only user-defined lists. UpdateChangeListsStorage wipes the
 * storage and rebuilds it from the given changelists, keeping only the user-defined ones.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;

namespace Codice.Client.BaseCommands.Changelist
{
    public class ChangelistManagementCmdImpl : CmdImpl
    {
        public ChangelistManagementCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Returns the names of every stored changelist. There is no type filter, so built-in lists
        /// are included.
        /// </summary>
        public List<string> GetUserDefinedChangeLists(WorkspaceInfo wkInfo)
        {
            List<string> mChangeLists = new List<string>();

            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            List<ChangeListStoreInfo> changeLists = storage.LoadChangelists();

            foreach (ChangeListStoreInfo changeList in changeLists)
            {
                mChangeLists.Add(changeList.ChangeListInfo.Name);
            }

            // The sort ignores case under the current culture, so "beta" and "Alpha" come back as
            // "Alpha", "beta".
            mChangeLists.Sort(StringComparer.CurrentCultureIgnoreCase);

            return mChangeLists;
        }

        public void AddUserDefinedChangelist(WorkspaceInfo wkInfo, string name, string description,
            bool bIsPersistent)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            // A reserved name throws before anything is written to storage.
            CheckChangelistName(name);

            ChangeListStoreInfo chStore = new ChangeListStoreInfo();
            chStore.ChangeListInfo = new ChangeListInfo();
            // The new list starts with an empty per-mount-point change collection, so it holds no
            // files.
            chStore.PerMountPointChanges = new List<MountPointRack>();

            chStore.ChangeListInfo.Description = description;
            chStore.ChangeListInfo.IsPersistent = bIsPersistent;
            chStore.ChangeListInfo.Name = name;
            chStore.ChangeListInfo.Type = ChangeListType.UserDefined;

            storage.CreateChangeList(chStore);
        }

        public void DeleteUserDefinedChangelist(WorkspaceInfo wkInfo, string name)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            ChangeListStoreInfo store = storage.LoadChangeListFromName(name);

            // Built-in lists cannot be deleted; only UserDefined ones reach DeleteChangeList.
            if (store.ChangeListInfo.Type != ChangeListType.UserDefined)
                throw new CmClientException("CHANGELIST_CANNOT_DELETE_BUILTIN_EX");

            storage.DeleteChangeList(store);
        }

        public void EditUserDefinedChangelist(WorkspaceInfo wkInfo, string name,
            EditChangelistAction action, string newValueArg, Persistence persistence)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            ChangeListStoreInfo store = storage.LoadChangeListFromName(name);

            if (store.ChangeListInfo.Type != ChangeListType.UserDefined)
                throw new CmClientException("CHANGELIST_CANNOT_EDIT_BUILTIN_EX");

            // Persistence is set before the action runs, so both the rename path and the update
            // path save it.
            SetPersistence(store, persistence);

            if (action == EditChangelistAction.Rename)
            {
                CheckChangelistName(newValueArg);

                // A non-null result means a list with the new name already exists, and the rename
                // is refused.
                ChangeListStoreInfo other = storage.LoadChangeListFromName(newValueArg, false);

                if (other != null)
                    throw new CmClientException("CHANGELIST_ALREADY_EXIST", newValueArg);

                // A rename removes the old entry and creates a new one. The same store object goes
                // back in with the new name and any persistence change.
                storage.DeleteChangeList(store);

                store.ChangeListInfo.Name = newValueArg;

                storage.CreateChangeList(store);
            }
            else
            {
                // Only the Description action changes the text, and a null value is stored as an
                // empty string. Any other action that is not Rename just saves the persistence
                // change.
                if (action == EditChangelistAction.Description)
                    store.ChangeListInfo.Description = newValueArg == null ? string.Empty : newValueArg;

                storage.UpdateChangeList(store);
            }
        }

        internal void ListUserDefinedChangelists(WorkspaceInfo wkInfo)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            List<ChangeListStoreInfo> changeLists = storage.LoadChangelists();

            foreach (ChangeListStoreInfo changeList in changeLists)
            {
                if (changeList.ChangeListInfo.Type != ChangeListType.UserDefined)
                    continue;

                // Only user-defined lists get this far, so BuiltIn is always empty here and no
                // extra space is added.
                string BuiltIn = GetBuiltIn(changeList.ChangeListInfo);

                // Example: a persistent list "fix" with description "bugs" prints as "fix" "bugs"
                // persistent. If it is not persistent, the line ends in a trailing space.
                NotifyMessage(string.Format(
                    "\"{0}\" \"{1}\" {2}{3}{4}",
                    changeList.ChangeListInfo.Name,
                    GetDescription(changeList),
                    BuiltIn,
                    string.IsNullOrEmpty(BuiltIn) ? string.Empty : " ",
                    GetPrintablePersistence(changeList)));
            }
        }

        static void CheckChangelistName(string name)
        {
            // The comparison ignores case under the invariant culture, so any casing of a reserved
            // name is rejected.
            foreach (string name_res in ChangeListConstants.ReservedNames)
                if (name_res.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    throw new CmClientException("CHANGELIST_INVALID_NAME", name);
        }

        private void SetPersistence(ChangeListStoreInfo clistInfo, Persistence persistence)
        {
            // Unchanged leaves the flag as stored. Every value other than Persistent clears it.
            if (persistence == Persistence.Unchanged)
                return;

            if (persistence == Persistence.Persistent)
            {
                clistInfo.ChangeListInfo.IsPersistent = true;
            }
            else
                clistInfo.ChangeListInfo.IsPersistent = false;
        }

        private string GetPrintablePersistence(ChangeListStoreInfo clist)
        {
            if (clist.ChangeListInfo.Type == ChangeListType.UserDefined)
                return clist.ChangeListInfo.IsPersistent ? "persistent" : string.Empty;
            else
                return string.Empty;
        }

        private string GetDescription(ChangeListStoreInfo clist)
        {
            // A null or empty description prints as the EMPTY_DESCRIPTION constant, so the quoted
            // field is never blank.
            if (string.IsNullOrEmpty(clist.ChangeListInfo.Description))
                return ChangeListConstants.EMPTY_DESCRIPTION;
            else
                return clist.ChangeListInfo.Description;
        }

        private string GetBuiltIn(ChangeListInfo clist)
        {
            if (clist.Type == ChangeListType.UserDefined)
                return string.Empty;
            else
                return ChangeListConstants.BUILT_IN;
        }
    }

    public static class UpdateChangeListsStorage
    {
        public static void ReplaceAll(List<ChangeList> updatedChangeLists, ChangeListStorage storage)
        {
            // Everything in storage is deleted first, built-in entries included. Only the
            // user-defined changelists in updatedChangeLists are then created again, each
            // converted by ChangeListBuilder.
            storage.DeleteAllChangeLists();

            foreach (ChangeList changeList in updatedChangeLists)
            {
                if (changeList.ChangeListInfo.Type != ChangeListType.UserDefined)
                    continue;

                ChangeListStoreInfo changeListStoreInfo =
                    ChangeListBuilder.CreateChangeListStorageInfo(changeList);

                storage.CreateChangeList(changeListStoreInfo);
            }
        }
    }
}
