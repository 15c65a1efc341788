/*
 * Adds the directories created by a checkin to the workspace's stored list of fully checked
 * directories. Only directory nodes that have a revision in the result finder are kept. The stored
 * list is loaded, the new entries are appended, and the list is saved again. If no directory
 * qualifies, storage is not touched.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

namespace Codice.Client.GameUI.Checkin
{
    public static class FullyCheckedDirectoriesAdder
    {
        public static void SaveNewDirectories(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            IList<TreeChangedNode> newItems,
            IResultFinder resultFinder)
        {
            if (newItems == null || newItems.Count == 0)
                return;

            List<FullyCheckedDirectory> newDirs = new List<FullyCheckedDirectory>();

            foreach (TreeChangedNode changedNode in newItems)
            {
                if (!changedNode.IsDirectory())
                    continue;

                // An xlinked directory is recorded under the xlink's own mount id, which is built
                // from its GUID under the parent mount. It takes the item id of the xlink's
                // resulting revision, and it is skipped when the finder has none.
                if (changedNode.Xlinked)
                {
                    RevisionInfo rev;

                    if (!resultFinder.TryGetXlinkResultRevision(
                            changedNode.Xlink.GUID, out rev))
                    {
                        continue;
                    }

                    FullyCheckedDirectory newDir = new FullyCheckedDirectory();
                    newDir.MountId = MountPointId.BuildForXlink(
                        changedNode.Xlink.GUID, mountId);
                    newDir.ItemId = rev.ItemId;
                    newDirs.Add(newDir);

                    continue;
                }

                if (changedNode.RevInfo == null)
                {
                    continue;
                }

                FullyCheckedDirectory newDir2 = new FullyCheckedDirectory();
                newDir2.MountId = mountId;

                RevisionInfo revInfo;

                // The finder is keyed by the local item id, but the entry stores the item id of
                // the resulting revision. After the added-node translation, this is the server
                // item id for an added directory.
                if (!resultFinder.TryGetResultRevision(changedNode.RevInfo.ItemId, out revInfo))
                {
                    continue;
                }

                newDir2.ItemId = revInfo.ItemId;
                newDirs.Add(newDir2);
            }

            if (newDirs.Count == 0)
                return;

            List<FullyCheckedDirectory> dirs = FullyCheckedDirectoriesStorage.Load(wkInfo);
            dirs.AddRange(newDirs);
            FullyCheckedDirectoriesStorage.Save(wkInfo, dirs);
        }
    }
}
