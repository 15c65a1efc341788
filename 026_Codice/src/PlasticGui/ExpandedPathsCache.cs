/*
 * Keeps a thread-safe list of expanded path strings, guarding each read and write with a lock on
 * the list itself. GetExpandedPaths hands out a copy, so callers can iterate it while other
 * threads keep changing the cache.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public class ExpandedPathsCache
    {
        public void Fill(List<string> paths)
        {
            // A null or empty list is a no-op. Duplicates are not filtered here, unlike in
            // AddExpandedPath.
            if (paths == null || paths.Count == 0) return;
            lock (mExpandedPathsCache)
            {
                foreach (string path in paths)
                {
                    mExpandedPathsCache.Add(path);
                }
            }
        }

        public List<string> GetExpandedPaths()
        {
            lock (mExpandedPathsCache)
            {
                return new List<string>(mExpandedPathsCache);
            }
        }

        public void AddExpandedPath(string path)
        {
            lock (mExpandedPathsCache)
            {
                if (mExpandedPathsCache.Contains(path))
                    return;

                mExpandedPathsCache.Add(path);
            }
        }

        public void RemoveExpandedPath(string path)
        {
            lock (mExpandedPathsCache)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited. Every entry
                // that begins with path is removed, so its descendants go too.
                for (int i = mExpandedPathsCache.Count - 1; i >= 0; i--)
                {
                    if (mExpandedPathsCache[i].StartsWith(path))
                        mExpandedPathsCache.RemoveAt(i);
                }
            }
        }

        public void Clear()
        {
            lock (mExpandedPathsCache)
            {
                mExpandedPathsCache.Clear();
            }
        }

        readonly List<string> mExpandedPathsCache = new List<string>();
    }
}
