/*
 * Collects the content hash of each uploaded revision and returns the hashes in the order the
 * revisions were registered, whatever order the hashes arrive in. AddHashForFile stores a hash or
 * replaces an earlier one. GetOrderedHashes throws NotSupportedException if any registered
 * revision has no hash yet. One lock guards both collections, so the methods can be called from
 * different threads.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Upload
{
    public class UploadedFilesHashes
    {
        internal void AddFileToUpload(long revId)
        {
            lock(mSyncLock)
            {
                // Duplicates are kept, so registering a revision twice makes its hash appear twice
                // in the ordered result.
                mUploadedFilesOnOrder.Add(revId);
            }
        }

        internal void AddHashForFile(long revId, string hash)
        {
            lock(mSyncLock)
            {
                mHashByFile[revId] = hash;
            }
        }

        internal List<string> GetOrderedHashes()
        {
            lock(mSyncLock)
            {
                var result = new List<string>(mUploadedFilesOnOrder.Count);

                foreach(long revId in mUploadedFilesOnOrder)
                {
                    string hash;

                    if (!mHashByFile.TryGetValue(revId, out hash))
                    {
                        throw new System.NotSupportedException(
                            string.Format("Hash for {0} not found", revId));
                    }

                    result.Add(hash);
                }

                return result;
            }
        }

        internal void Clear()
        {
            lock(mSyncLock)
            {
                mUploadedFilesOnOrder.Clear();
                mHashByFile.Clear();
            }
        }

        readonly List<long> mUploadedFilesOnOrder = new List<long>();
        readonly Dictionary<long, string> mHashByFile = new Dictionary<long, string>();
        readonly object mSyncLock = new object();
    }
}
