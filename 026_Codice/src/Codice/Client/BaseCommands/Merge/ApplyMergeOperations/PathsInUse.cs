/*
 * Keeps, for each item id, a record of a path that was already occupied and the free path used in
 * its place. TryFixUsedPath asks ConflictPath for an unused path and records the pair only when it
 * differs from the original. AddPathInUseInfo merges records gathered elsewhere, and GetPaths
 * returns a copied list. A later record for the same item replaces the earlier one.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal class PathsInUse
    {
        internal string TryFixUsedPath(
            string path, object itemId, ConflictPath.ICheckPathInUse checker)
        {
            string notUsedPath = ConflictPath.GetNotUsedPath(path, checker);

            // A free path is returned as it is, and nothing is recorded for it.
            if (notUsedPath != path)
                mPathInUseByItem[itemId] = new Path(itemId, path, notUsedPath);

            return notUsedPath;
        }

        internal void AddPathInUseInfo(List<Path> pathsInUse)
        {
            foreach (Path pathInUse in pathsInUse)
                mPathInUseByItem[pathInUse.ItemId] = pathInUse;
        }

        internal List<Path> GetPaths()
        {
            return new List<Path>(mPathInUseByItem.Values);
        }

        internal class Path
        {
            internal Path(object itemId, string originalPath, string newPath)
            {
                mItemId = itemId;
                mOriginalPath = originalPath;
                mNewPath = newPath;
            }

            internal object ItemId
            {
                get { return mItemId; }
            }

            internal string OriginalPath
            {
                get { return mOriginalPath; }
            }

            internal string NewPath
            {
                get { return mNewPath; }
            }

            object mItemId;
            string mOriginalPath;
            string mNewPath;
        }

        /// <summary>
        /// Keyed by item id, so each item holds at most one record.
        /// </summary>
        Dictionary<object, Path> mPathInUseByItem = new Dictionary<object, Path>();
    }
}
