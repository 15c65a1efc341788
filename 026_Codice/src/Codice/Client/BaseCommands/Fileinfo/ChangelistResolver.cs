/*
 * Maps workspace revisions to the pending changelists they are stored in. On the first query it
 * loads every changelist saved for the workspace into a cache keyed by mount point id and then by
 * item or revision id. Later queries are plain dictionary lookups, and any miss returns null.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer.DataStore;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;

namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class ChangelistResolver
    {
        internal ChangelistResolver(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        internal ChangeListInfo GetChangelist(MountPointWithPath mountPoint, RevisionInfo revInfo)
        {
            // A null revision (private item) never belongs to a changelist.
            if (revInfo == null)
                return null;

            // The storage is read only once per resolver instance, and later calls reuse the
            // cache.
            Initialize();

            Dictionary<long, ChangeListInfo> changelists;
            if (!mCache.TryGetValue(mountPoint.Id, out changelists))
                return null;

            ChangeListInfo changelist;
            if (!changelists.TryGetValue(GetIdForChangeslist(revInfo), out changelist))
                return null;

            return changelist;
        }

        void Initialize()
        {
            if (bAlreadyInitialized)
                return;

            ChangeListStorage storage = ChangeListStorage.CreateFromWorkspace(mWkInfo);
            List<ChangeListStoreInfo> storeChangelists = storage.LoadChangelists();

            foreach (ChangeListStoreInfo storeChangelist in storeChangelists)
            {
                string changelistName = storeChangelist.ChangeListInfo.Name;
                List<MountPointRack> storedMounts = storeChangelist.PerMountPointChanges;

                foreach (MountPointRack storedMount in storedMounts)
                {
                    Dictionary<long, ChangeListInfo> idToChangelistName;
                    if (!mCache.TryGetValue(storedMount.MountId, out idToChangelistName))
                    {
                        idToChangelistName = new Dictionary<long, ChangeListInfo>();
                        mCache.Add(storedMount.MountId, idToChangelistName);
                    }

                    foreach (long id in storedMount.Ids)
                        idToChangelistName[id] = storeChangelist.ChangeListInfo;
                }
            }

            bAlreadyInitialized = true;
        }

        long GetIdForChangeslist(RevisionInfo revInfo)
        {
            // The key depends on the revision. A negative ItemId is used as is. Otherwise a
            // negative revision Id selects ParentId, and in all other cases the revision Id is the
            // key, e.g. ItemId 10, Id -1 and ParentId 33 give 33.
            if (revInfo.ItemId < 0)
                return revInfo.ItemId;
            else if (revInfo.Id < 0)
                return revInfo.ParentId;

            return revInfo.Id;
        }

        WorkspaceInfo mWkInfo;

        Dictionary<MountPointId, Dictionary<long, ChangeListInfo>> mCache = new Dictionary<MountPointId, Dictionary<long, ChangeListInfo>>();

        bool bAlreadyInitialized = false;
    }
}
