/*
 * Wraps the platform default reader and memoizes each directory's child list by path, compared
 * with the platform path comparer. Repeated requests for a path return the same list object
 * without reading the disk again.
 */
using System.Collections.Generic;

namespace Codice.Client.Common.FsNodeReaders
{
    public class CachedFsNodeReader : FsReader.IFsNodeReader
    {
        readonly FsReader.IFsNodeReader mReader;
        Dictionary<string, List<FsNode>> mFsNodeByPath =
            new Dictionary<string, List<FsNode>>(PathHelper.GetPathComparer());
        readonly object mSyncLock = new object();

        public CachedFsNodeReader()
        {
            mReader = DefaultFsNodeReader.GetDefaultReader();
        }

        public List<FsNode> GetDirectoryChildren(string directory)
        {
            List<FsNode> children;

            lock (mSyncLock)
            {
                // Doing the lookup and the insert under one lock stops two threads from both
                // missing the same path and then colliding on a duplicate Add.
                if (!mFsNodeByPath.TryGetValue(directory, out children))
                {
                    children = mReader.GetDirectoryChildren(directory);
                    mFsNodeByPath.Add(directory, children);
                }
                return children;
            }
        }
    }
}
