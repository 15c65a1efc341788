/*
 * Resolves the current repository path of an item in a merge difference. The item is either one
 * that already exists or one that is about to be created, and undo operations need the opposite
 * side. An existing item's recorded path is checked against the injected finder, and if it no
 * longer fits, the finder is asked for the item's path by id. A new item's path is built by
 * resolving its parent the same way and appending the original name. Moves are split into a source
 * side and a destination side, and undo swaps which side is treated as existing and which as new.
 */
using System.IO;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common.Merge
{
    public class MergePathResolver
    {
        public MergePathResolver(IPathFinder finder)
        {
            mFinder = finder;
        }

        /// <summary>
        /// Added and moved items are not yet at their target, so their path is rebuilt from the
        /// parent. Deleted and changed items exist, so their own path is validated. Any other
        /// status yields null.
        /// </summary>
        public string GetDifferencePath(Difference diff)
        {
            switch(diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                case Difference.DiffNodeStatus.Moved:
                    return CalculateNewPath(diff);

                case Difference.DiffNodeStatus.Deleted:
                case Difference.DiffNodeStatus.Changed:
                    return CalculateExistingPath(diff);
            }

            return null;
        }

        public string GetMovedSrcPath(DiffMoved diff)
        {
            return CalculateExistingPath(diff.SrcPath, diff.ItemId);
        }

        public string GetMovedDstPath(DiffMoved diff)
        {
            return CalculateNewPath(diff.DstPath, diff.DstParentItemId);
        }

        /// <summary>
        /// Mirror of GetDifferencePath. Undoing an add, move or change acts on the item that exists
        /// now. Undoing a delete recreates the item under its parent.
        /// </summary>
        public string GetDifferencePathToUndo(Difference diff)
        {
            switch(diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                case Difference.DiffNodeStatus.Moved:
                case Difference.DiffNodeStatus.Changed:
                    return CalculateExistingPath(diff);

                case Difference.DiffNodeStatus.Deleted:
                    return CalculateNewPath(diff);
            }

            return null;
        }

        public string GetMovedSrcPathToUndo(DiffMoved diff)
        {
            return CalculateNewPath(diff.SrcPath, diff.SrcParentItemId);
        }

        public string GetMovedDstPathToUndo(DiffMoved diff)
        {
            return CalculateExistingPath(diff.DstPath, diff.ItemId);
        }

        /// <summary>
        /// Keeps the recorded path when the finder confirms it still belongs to the item. Otherwise
        /// it returns whatever the finder reports for the id, which may be null.
        /// </summary>
        protected virtual string GetValidPath(string path, object itemId)
        {
            if (mFinder.IsValidPathForItem(path, itemId))
                return path;

            return mFinder.GetItemPath(itemId);
        }

        string CalculateExistingPath(Difference diff)
        {
            return CalculateExistingPath(diff.Path, diff.ItemId);
        }

        string CalculateExistingPath(string path, object itemId)
        {
            return GetValidPath(path, itemId);
        }

        string CalculateNewPath(Difference diff)
        {
            return CalculateNewPath(diff.Path, diff.ParentItemId);
        }

        string CalculateNewPath(string path, long parentItemId)
        {
            // A parent id of -1 with path "/" is the root itself, which has no parent to resolve.
            if (parentItemId == -1 && path == "/")
                return path;

            string parentPath = GetValidPath(
                MergePathOperations.GetParent(path), parentItemId);

            // The parent could not be located, so no path can be built for the child, and null is
            // passed back to the caller.
            if (parentPath == null)
                return null;

            // Example: for "/a/b/c", the parent "/a/b" is validated against parentItemId. If the
            // finder reports that parent at "/x", the result combines "/x" with the name "c".
            return MergePathOperations.CombineCmPath(
                parentPath,
                MergePathOperations.GetName(path));
        }

        IPathFinder mFinder;

        public interface IPathFinder
        {
            string GetItemPath(object itemId);
            bool IsValidPathForItem(string cmPath, object itemId);
        }
    }
}
