/*
 * Contract for locating items in a workspace tree by untyped item id, scoped by a mount given as a
 * MountPointWithPath or a MountPointId. It checks whether an item is loaded, gets its cm path,
 * tests whether a cm path is valid for it, and tests whether it lies under a folder id.
 */
using System.Collections.Generic;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceItemFinder
    {
        bool IsValidCmPathForItem(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            string itemCmPath,
            object itemId);

        string GetItemCmPath(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            object itemId);

        /// <summary>
        /// Batch form of IsItemLoadedOnMountId. It takes a list of item ids and returns a list of
        /// bools.
        /// </summary>
        List<bool> AreItemsLoadedOnMountId(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            List<object> itemIds);

        bool IsItemLoadedOnMountId(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            object itemId);

        bool IsItemLoaded(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            object itemId);

        void InvalidateItemFinder(WorkspaceInfo wkInfo);

        bool IsItemUnderFolder(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            string itemCmPath,
            object itemId,
            object folderId);
    }
}
