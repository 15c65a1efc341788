/*
 * Compares two directory listings and reports one change record per child: added, removed,
 * renamed, permissions modified, file revision modified, or xlink target modified. Null and empty
 * arrays are treated alike. If both are empty the result is null, and if only one side is empty
 * every child is reported as added or removed. Otherwise a single merge pass walks both arrays
 * together, matching children by item id. It relies on both arrays being sorted in
 * ChildItemItemIdComparer order.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Differences
{
    public class DirectoryDiff
    {
        public static List<ChildrenItemChange> CalculateDirectoryChanges(
            ChildItem[] baseDir, ChildItem[] dir)
        {
            // When both listings are empty the result is null, not an empty list, so callers must
            // check for null.
            if ((dir == null || dir.Length == 0)
                && (baseDir == null || baseDir.Length == 0))
            {
                return null;
            }
            else if (baseDir == null || baseDir.Length == 0)
            {
                return GenerateAllAdded(dir);
            }
            else if (dir == null || dir.Length == 0)
            {
                return GenerateAllRemoved(baseDir);
            }

            return GenerateChanges(baseDir, dir);
        }

        static List<ChildrenItemChange> GenerateAllAdded(
            ChildItem[] dir)
        {
            List<ChildrenItemChange> changes = new List<ChildrenItemChange>();

            for (int i = 0; i < dir.Length; i++)
            {
                changes.Add(new ChildrenItemChange(
                    dir[i], ChildrenItemChangeType.Added));
            }

            return changes;
        }

        static List<ChildrenItemChange> GenerateAllRemoved(
            ChildItem[] baseDir)
        {
            List<ChildrenItemChange> changes = new List<ChildrenItemChange>();

            for (int i = 0; i < baseDir.Length; i++)
            {
                changes.Add(new ChildrenItemChange(
                    baseDir[i], ChildrenItemChangeType.Removed));
            }

            return changes;
        }

        /// <summary>
        /// Precondition: both arrays are non-empty and sorted ascending by ChildItemItemIdComparer.
        /// If the input is not sorted, matching children end up reported as a removal plus an
        /// addition.
        /// </summary>
        static List<ChildrenItemChange> GenerateChanges(
            ChildItem[] baseDir, ChildItem[] dir)
        {
            List<ChildrenItemChange> changes = new List<ChildrenItemChange>();

            ChildItemItemIdComparer itemIdComparer =
                new ChildItemItemIdComparer();

            int indexBase = 0;
            int indexDir = 0;

            // Costs O(n)
            do{
                ChildItem baseChild = baseDir[indexBase];
                ChildItem child = dir[indexDir];

                int compareResult = itemIdComparer.Compare(
                    baseChild, child);

                // The base child sorts first, so its item id is absent from the new listing and it
                // was removed. Example: base ids [1,3] and dir ids [2,3] give 1 Removed, then 2
                // Added, then 3 compared in both.
                if (compareResult < 0)
                {
                    changes.Add(new ChildrenItemChange(
                        baseChild, ChildrenItemChangeType.Removed));

                    indexBase++;
                    continue;
                }

                if (compareResult > 0)
                {
                    changes.Add(new ChildrenItemChange(
                        child, ChildrenItemChangeType.Added));

                    indexDir++;
                    continue;
                }

                // The same item appears on both sides, so both indexes advance. At most one change
                // is reported, checked in order: name, protection, file revision, then xlink.
                // Example: a child renamed from a.txt to b.txt whose protection also changed is
                // reported only as Renamed.
                indexBase++;
                indexDir++;

                if (!baseChild.Name.Equals(child.Name))
                {
                    changes.Add(new ChildrenItemChange(
                        child, ChildrenItemChangeType.Renamed));
                    continue;
                }

                if (baseChild.ItemFSProtection != child.ItemFSProtection)
                {
                    changes.Add(new ChildrenItemChange(
                        child, ChildrenItemChangeType.ModifiedFilePerm));
                    continue;
                }

                // Non-xlink children are compared by FileRevisionId alone. Xlink children skip
                // that check and compare their xlinks instead.
                if (!ChildXlink.IsChildXlinkInfo(baseChild))
                {
                    if (baseChild.FileRevisionId != child.FileRevisionId)
                    {
                        changes.Add(new ChildrenItemChange(
                            child, ChildrenItemChangeType.ModifiedRevisionId));
                    }

                    continue;
                }

                Xlink baseXlink = ChildXlink.GetXlink(baseChild);
                Xlink xlink = ChildXlink.GetXlink(child);

                if (!XlinkChangedChecker.IsChanged(baseXlink, xlink))
                    continue;

                changes.Add(new ChildrenItemChange(
                    child, ChildrenItemChangeType.ModifiedXlinkTarget));

            } while (indexBase < baseDir.Length && indexDir < dir.Length);

            // After the merge at most one array still has items. Leftover children in dir are
            // additions and leftover children in baseDir are removals.
            while (indexDir < dir.Length){
                changes.Add(new ChildrenItemChange(
                    dir[indexDir], ChildrenItemChangeType.Added));
                indexDir++;
            }

            while (indexBase < baseDir.Length){
                changes.Add(new ChildrenItemChange(
                    baseDir[indexBase], ChildrenItemChangeType.Removed));
                indexBase++;
            }

            return changes;
        }
    }
}
