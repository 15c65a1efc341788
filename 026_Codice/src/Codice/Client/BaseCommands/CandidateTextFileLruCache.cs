/*
 * A dictionary from path to linked-list node gives lookup by path, while the list holds the order
 * of use, with the most recent at its head and eviction candidates at its tail. mTotalSize keeps
 * the sum of the kept contents' sizes, and both structures must change together.
 */
using System.Collections.Generic;

using Codice.CM.Client.Differences;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Keeps the diff contents of candidate text files by path, the most recently used first.
    /// A file over the file size limit is not kept; when the kept files go over the total limit,
    /// the least recently used ones leave.
    /// </summary>
    internal class CandidateTextFileLruCache
    {
        internal CandidateTextFileLruCache(int maxFileSize, long maxTotalSize)
        {
            mMaxFileSize = maxFileSize;
            mMaxTotalSize = maxTotalSize;
        }

        internal bool TryGetTextFile(string path, out IFileDiffComparable content)
        {
            LinkedListNode<KeyValuePair<string, IFileDiffComparable>> node;
            if (!mNodes.TryGetValue(path, out node))
            {
                content = null;
                return false;
            }

            // A hit moves the node to the head, so it is evicted last.
            mUsage.Remove(node);
            mUsage.AddFirst(node);

            content = node.Value.Value;
            return true;
        }

        internal void SetTextFile(string path, IFileDiffComparable content)
        {
            // A null or too large content is dropped, and any entry already kept for the path
            // stays as it was.
            if (content == null || content.Size > mMaxFileSize)
                return;

            LinkedListNode<KeyValuePair<string, IFileDiffComparable>> existing;
            if (mNodes.TryGetValue(path, out existing))
            {
                // Replacing a path takes out its old size first, so the total counts each path
                // once.
                mTotalSize -= existing.Value.Value.Size;
                mUsage.Remove(existing);
                mNodes.Remove(path);
            }

            mNodes[path] = mUsage.AddFirst(
                new KeyValuePair<string, IFileDiffComparable>(path, content));
            mTotalSize += content.Size;

            // Count > 1 keeps the newest entry even when it alone is over the total limit. Example
            // with a total limit of 150: A of 80 and B of 60 give 140; adding C of 50 gives 190,
            // so A, the least recently used, leaves and 110 remains.
            while (mTotalSize > mMaxTotalSize && mUsage.Count > 1)
            {
                LinkedListNode<KeyValuePair<string, IFileDiffComparable>> last = mUsage.Last;
                mUsage.RemoveLast();
                mNodes.Remove(last.Value.Key);
                mTotalSize -= last.Value.Value.Size;
            }
        }

        readonly int mMaxFileSize;
        readonly long mMaxTotalSize;
        long mTotalSize;

        readonly Dictionary<string, LinkedListNode<KeyValuePair<string, IFileDiffComparable>>> mNodes =
            new Dictionary<string, LinkedListNode<KeyValuePair<string, IFileDiffComparable>>>();
        readonly LinkedList<KeyValuePair<string, IFileDiffComparable>> mUsage =
            new LinkedList<KeyValuePair<string, IFileDiffComparable>>();
    }
}
