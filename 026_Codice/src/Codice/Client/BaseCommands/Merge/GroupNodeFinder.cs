/*
 * Two decorators add an in-memory overlay to an existing path finder and to an existing
 * path-in-use checker. Entries added through AddItemPath or AddUsedPath are answered from the
 * overlay. Anything not recorded there falls through to the wrapped object. Invalidate drops every
 * recorded entry and restores the wrapped object's behaviour.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.MergePathResolver;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    internal class GroupNodeFinder : IPathFinder
    {
        internal GroupNodeFinder(IPathFinder finder)
        {
            mFinder = finder;
        }

        internal void Invalidate()
        {
            mItemPathCache.Clear();
        }

        internal void AddItemPath(object itemId, string cmPath)
        {
            // Overwrites any earlier path for the same item, so the last path recorded wins.
            mItemPathCache[itemId] = cmPath;
        }

        /// <summary>
        /// IPathFinder implementation
        /// </summary>
        public string GetItemPath(object itemId)
        {
            string path;
            // A recorded path takes priority over the wrapped finder for that item.
            if (mItemPathCache.TryGetValue(itemId, out path))
            {
                return path;
            }

            return mFinder.GetItemPath(itemId);
        }

        /// <summary>
        /// IPathFinder implementation
        /// </summary>
        public bool IsValidPathForItem(string cmPath, object itemId)
        {
            string path;
            if (mItemPathCache.TryGetValue(itemId, out path))
            {
                // An item with a recorded path is valid only at exactly that path, compared with
                // ordinal, case-sensitive string equality. The wrapped finder is not consulted for
                // it.
                return path == cmPath;
            }

            return mFinder.IsValidPathForItem(cmPath, itemId);
        }

        IPathFinder mFinder;
        Dictionary<object, string> mItemPathCache = new Dictionary<object, string>();
    }

    internal class GroupUsedPathChecker : ConflictPath.ICheckPathInUse
    {
        internal GroupUsedPathChecker(ConflictPath.ICheckPathInUse pathInUseChecker)
        {
            mPathInUseChecker = pathInUseChecker;

            // Keys ignore case on case-insensitive file systems, so "Src/A" and "src/a" count as
            // the same used path there.
            mItemPathCache = PathHelper.IsCaseInsensitiveFs()
                ? new Dictionary<string, object>(
                    System.StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// ICheckPathInUse implementation
        /// </summary>
        public bool IsPathInUse(string path)
        {
            // Only the presence of a key matters; the stored values are always null.
            if (mItemPathCache.ContainsKey(path))
                return true;

            return mPathInUseChecker.IsPathInUse(path);
        }

        /// <summary>
        /// ICheckPathInUse implementation
        /// </summary>
        public string GetPathSeparator()
        {
            return mPathInUseChecker.GetPathSeparator();
        }

        internal void Invalidate()
        {
            mItemPathCache.Clear();
        }

        internal void AddUsedPath(string path)
        {
            // Dictionary.Add throws ArgumentException if the path is already recorded. On
            // case-insensitive file systems this includes a path that differs only in case.
            mItemPathCache.Add(path, null);
        }

        ConflictPath.ICheckPathInUse mPathInUseChecker;
        Dictionary<string, object> mItemPathCache;
    }
}
