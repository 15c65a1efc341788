/*
 * Finds the pending merge links for a changed item, with one method for each change kind:
 * modified, added, deleted or moved. Each method takes a mount point id and an untyped item id,
 * and returns a list.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Merge
{
    public interface IChangedItemsMergesFinder
    {
        IList<PendingMergeLink> GetMergesForModifiedItem(
            MountPointId mountId,
            object itemId);

        IList<PendingMergeLink> GetMergesForAddedItem(
            MountPointId mountId,
            object itemId);

        IList<PendingMergeLink> GetMergesForDeletedItem(
            MountPointId mountId,
            object itemId);

        IList<PendingMergeLink> GetMergesForMovedItem(
            MountPointId mountId,
            object itemId);
    }
}
