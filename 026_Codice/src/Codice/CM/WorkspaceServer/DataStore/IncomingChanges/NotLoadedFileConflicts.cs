/*
 * Removes incoming file conflicts whose destination items are not loaded in the workspace tree,
 * editing the given per-mount list in place. Filter asks the tree handler once per mount, passing
 * the destination item ids in conflict order. It removes unloaded conflicts and drops any mount
 * that ends up empty or for which the handler returns null. It reports whether anything was
 * removed.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;

namespace Codice.CM.WorkspaceServer.DataStore.IncomingChanges
{
    public class NotLoadedFileConflicts
    {
        public static bool Filter(
            WorkspaceInfo wkInfo,
            List<FileConflictsPerMount> allConflicts,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            bool bFiltered = false;

            // The loop runs backwards so that RemoveAt never shifts an index not yet visited; the
            // inner loop does the same.
            for (int i = allConflicts.Count - 1; i >= 0; i--)
            {
                List<FileConflict> fileConflicts = allConflicts[i].FileConflicts;

                List<object> itemIds = GetItemIdsFromConflicts(fileConflicts);

                List<bool> loadedItems = wkTreeHandler.AreItemsLoadedOnMountId(
                    wkInfo, allConflicts[i].MountId, itemIds);

                if (loadedItems == null)
                {
                    allConflicts.RemoveAt(i);
                    bFiltered = true;
                    continue;
                }

                // loadedItems is read at the same index as fileConflicts, so it must hold one flag
                // per conflict in that order; for example, flags [true, false, true] remove only
                // the second conflict.
                for (int j = fileConflicts.Count - 1; j >= 0; j--)
                {
                    if (loadedItems[j])
                        continue;

                    bFiltered = true;
                    fileConflicts.RemoveAt(j);
                }

                if (fileConflicts.Count > 0)
                    continue;

                allConflicts.RemoveAt(i);
                bFiltered = true;
            }

            return bFiltered;
        }

        static List<object> GetItemIdsFromConflicts(List<FileConflict> conflicts)
        {
            List<object> result = new List<object>(conflicts.Count);

            foreach (FileConflict conflict in conflicts)
                result.Add(conflict.GetDstItemId());

            return result;
        }
    }
}
