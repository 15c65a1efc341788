/*
 * Indexes download entries by the revision id they will download, so callers can tell ids held by
 * one entry from ids shared by several. Build fills both caches in one pass. The first entry for
 * an id goes to the unique cache, and later ones go to the duplicate list. A final sweep then
 * moves that first entry into the duplicate list, so each id ends in exactly one of the two
 * caches.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Download
{
    internal class DownloadFileInfoFinder
    {
        internal static DownloadFileInfoFinder Build(IList<DownloadFileInfo> infos)
        {
            DownloadFileInfoFinder result = new DownloadFileInfoFinder();
            result.InitializeInfoCache(infos);
            return result;
        }

        internal bool TryGetUniqueFileInfo(long revId, out DownloadFileInfo result)
        {
            // This misses for ids that appear more than once, because those live only in the
            // duplicate cache.
            return mInfoCache.TryGetValue(revId, out result);
        }

        internal bool TryGetDuplicatedFileInfos(long revId, out List<DownloadFileInfo> result)
        {
            return mDuplicatedInfoCache.TryGetValue(revId, out result);
        }

        void InitializeInfoCache(IList<DownloadFileInfo> infos)
        {
            long revId;

            foreach (DownloadFileInfo info in infos)
            {
                revId = info.RevIdToDownload;
                if (!mInfoCache.ContainsKey(revId))
                {
                    mInfoCache[revId] = info;
                    continue;
                }

                AddDuplicatedEntry(revId, info);
            }

            // Without this sweep, the first entry for a repeated id would stay unique. For
            // example, entries A, B and C, all with id 7, end as duplicates [B, C, A] with no
            // unique entry.
            CleanDuplicatedEntries();
        }

        void AddDuplicatedEntry(long id, DownloadFileInfo info)
        {
            List<DownloadFileInfo> duplicatedInfo;
            if (!mDuplicatedInfoCache.TryGetValue(id, out duplicatedInfo))
            {
                duplicatedInfo = new List<DownloadFileInfo>();
                mDuplicatedInfoCache[id] = duplicatedInfo;
            }

            duplicatedInfo.Add(info);
        }

        void CleanDuplicatedEntries()
        {
            DownloadFileInfo info;
            foreach (KeyValuePair<long, List<DownloadFileInfo>> entry in mDuplicatedInfoCache)
            {
                if (!mInfoCache.TryGetValue(entry.Key, out info))
                    continue;

                entry.Value.Add(info);
                mInfoCache.Remove(entry.Key);
            }
        }

        Dictionary<long, DownloadFileInfo> mInfoCache = new Dictionary<long, DownloadFileInfo>();
        Dictionary<long, List<DownloadFileInfo>> mDuplicatedInfoCache = new Dictionary<long, List<DownloadFileInfo>>();
    }
}
