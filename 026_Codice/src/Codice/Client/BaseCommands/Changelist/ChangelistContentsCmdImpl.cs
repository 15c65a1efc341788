using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;

namespace Codice.Client.BaseCommands.Changelist
{
    /// <summary>
    /// Moves controlled items into and out of user-defined changelists. A changelist stores item
    /// ids per mount point, and an item belongs to one changelist at most: adding it to one takes
    /// it out of every other stored changelist. Taking it out of a changelist puts it back in the
    /// Default changelist the next time changelists are built (see ChangeListBuilder).
    /// Built-in changelists cannot be the target.
    /// </summary>
    public class ChangelistContentsCmdImpl : CmdImpl
    {
        public ChangelistContentsCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// The paths are workspace paths of controlled items, taken as given (with bSymlink the
        /// path of a symlink names the link itself, which is how CommandLinePaths read it). A path
        /// that is not controlled fails the whole call before anything is stored.
        /// </summary>
        public void AddToUserDefinedChangelist(
            WorkspaceInfo wkInfo, string changelistName, List<string> paths, bool bSymlink)
        {
            AddToUserDefinedChangelist(
                wkInfo, changelistName, GetMountPointChanges(paths));
        }

        public void AddToUserDefinedChangelist(
            WorkspaceInfo wkInfo, string changelistName, List<MountPointRack> mountPointChanges)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            ChangeListStoreInfo target = LoadUserDefined(storage, changelistName);

            foreach (ChangeListStoreInfo other in storage.LoadChangelists())
            {
                if (other.ChangeListInfo.Name == target.ChangeListInfo.Name)
                    continue;

                if (RemoveIds(other, mountPointChanges))
                    storage.UpdateChangeList(other);
            }

            if (target.PerMountPointChanges == null)
                target.PerMountPointChanges = new List<MountPointRack>();

            foreach (MountPointRack rack in mountPointChanges)
            {
                foreach (long itemId in rack.Ids)
                {
                    ChangeListBuilder.AddToMountPointChanges(
                        rack.MountId, itemId, target.PerMountPointChanges);
                }
            }

            storage.UpdateChangeList(target);
        }

        public void DeleteFromUserDefinedChangelist(
            WorkspaceInfo wkInfo, string changelistName, List<string> paths, bool bSymlink)
        {
            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(wkInfo);

            ChangeListStoreInfo target = LoadUserDefined(storage, changelistName);

            if (RemoveIds(target, GetMountPointChanges(paths)))
                storage.UpdateChangeList(target);
        }

        static ChangeListStoreInfo LoadUserDefined(
            ChangeListStorage storage, string changelistName)
        {
            ChangeListStoreInfo result = storage.LoadChangeListFromName(changelistName);

            if (result.ChangeListInfo.Type != ChangeListType.UserDefined)
                throw new CmClientException("CHANGELIST_CANNOT_EDIT_BUILTIN_EX");

            return result;
        }

        static List<MountPointRack> GetMountPointChanges(List<string> paths)
        {
            IWorkspaceTreeHandler handler = CmConnection.Get().GetWorkspaceTreeHandler();

            List<MountPointRack> result = new List<MountPointRack>();

            foreach (string path in paths)
            {
                WorkspaceTreeNode node = handler.WkGetWorkspaceTreeNode(path);

                if (node == null || node.RevInfo == null)
                    throw new CmException("ITEM_NOT_FOUND", path);

                MountPointWithPath mount = handler.GetMountPointFromPath(path);

                ChangeListBuilder.AddToMountPointChanges(
                    mount.Mount.Id, node.RevInfo.ItemId, result);
            }

            return result;
        }

        /// <summary>
        /// True when any id was removed; racks left empty are dropped.
        /// </summary>
        static bool RemoveIds(ChangeListStoreInfo changeList, List<MountPointRack> toRemove)
        {
            if (changeList.PerMountPointChanges == null)
                return false;

            bool bRemoved = false;

            foreach (MountPointRack rackToRemove in toRemove)
            {
                foreach (MountPointRack rack in changeList.PerMountPointChanges)
                {
                    if (!rackToRemove.MountId.Equals(rack.MountId))
                        continue;

                    foreach (long itemId in rackToRemove.Ids)
                        bRemoved |= rack.Ids.Remove(itemId);
                }
            }

            changeList.PerMountPointChanges.RemoveAll(rack => rack.Ids.Count == 0);

            return bRemoved;
        }
    }
}
