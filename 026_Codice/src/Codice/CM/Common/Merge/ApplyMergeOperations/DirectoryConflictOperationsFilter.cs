/*
 * Filters the pending merge differences after a single directory deletion has been applied, so
 * that changes inside the deleted directory are skipped. If the applied operations are anything
 * other than exactly one deleted directory, the input list comes back unchanged. Otherwise each
 * difference whose parent lies under the deleted item is dropped and counted as applied on the
 * progress tracker. A move is dropped only when both its source and its destination parents are
 * under that directory.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Update;
using Codice.Client.Common;


namespace Codice.CM.Common.Merge.ApplyMergeOperations
{
    internal static class DirectoryConflictOperationsFilter
    {
        /// <summary>
        /// Returns the same ops instance, not a copy, unless the filter applies; only then is a new
        /// list built.
        /// </summary>
        internal static List<Difference> FilterOpsUnderDeleteToApply(
            List<Difference> opsToApply,
            List<Difference> ops,
            IItemUnderFolderChecker underFolderChecker,
            Codice.Client.BaseCommands.UpdateProgress updateProgress)
        {
            // Zero applied operations, or two or more, leave ops untouched.
            if (opsToApply.Count != 1)
                return ops;

            Difference opApplied = opsToApply[0];

            if (opApplied.Status != Difference.DiffNodeStatus.Deleted)
                return ops;

            if (!opApplied.IsDirectory)
                return ops;

            List<Difference> filteredDiff = new List<Difference>();

            foreach (Difference diff in ops)
            {
                // Example: if deleted directory item 7 is the parent item of a change, the change
                // is dropped; a change with another parent is decided by the checker.
                if (IsDifferenceUnderItem(diff, opApplied.ItemId, underFolderChecker))
                {
                    // Dropped differences still advance progress, so the count of applied
                    // operations still covers every entry in ops.
                    if (updateProgress != null)
                        updateProgress.AddAppliedOperation();
                    continue;
                }

                filteredDiff.Add(diff);
            }

            return filteredDiff;
        }

        static bool IsDifferenceUnderItem(
            Difference diff, object item, IItemUnderFolderChecker underFolderChecker)
        {
            // A non-move is judged by the parent of its path and its parent item id, not by the
            // item itself.
            if (diff.Status != Difference.DiffNodeStatus.Moved)
            {
                return IsItemUnderFolder(
                    GetParentPath(diff.Path),
                    diff.ParentItemId,
                    item,
                    underFolderChecker);
            }

            DiffMoved diffMoved = (DiffMoved)diff;

            // A move out of, or into, the deleted directory fails one of the two checks and is
            // kept.
            if (!IsItemUnderFolder(
                GetParentPath(diffMoved.SrcPath),
                diffMoved.SrcParentItemId,
                item,
                underFolderChecker))
            {
                return false;
            }

            return IsItemUnderFolder(
                GetParentPath(diffMoved.DstPath),
                diffMoved.DstParentItemId,
                item,
                underFolderChecker);
        }

        static bool IsItemUnderFolder(
            string cmPath,
            long itemId,
            object folderItemId,
            IItemUnderFolderChecker underFolderChecker)
        {
            // long.Equals(object) is true only for a boxed long of the same value; a direct child
            // matches here without consulting the checker.
            if (itemId.Equals(folderItemId))
                return true;

            return underFolderChecker.IsItemUnderFolder(cmPath, itemId, folderItemId);
        }

        static string GetParentPath(string cmPath)
        {
            return MergePathOperations.GetParent(cmPath);
        }
    }
}
