// Stand-in for the version-control server's label (marker) handler: labels changesets of the store's repositories,
// moves a label to another changeset, renames and deletes labels and finds a label by its id or name; the other calls
// are not served.
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class MarkerHandler : IMarkerHandler
    {
        internal MarkerHandler(Store store)
        {
            mStore = store;
        }

        public MarkerInfo CreateMarker(RepId repId, MarkerInfo mkInfo)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                if (repository.Labels.Exists(label => label.Name == mkInfo.Name))
                    throw new CmException("MK_ALREADY_EXISTS", mkInfo.Name);

                MarkerInfo result = repository.New(new MarkerInfo
                {
                    Name = mkInfo.Name, Changeset = repository.GetChangeset(mkInfo.Changeset).ChangesetId,
                    Comment = mkInfo.Comment
                });
                repository.Labels.Add(result);
                mStore.OnRollback(() => repository.Labels.Remove(result));
                return result;
            }
        }

        public bool CheckMarkerExists(RepId repId, MarkerInfo mkInfo) { throw new NotSupportedException(); }
        public MarkerInfo CreateMarker(RepId repId, MarkerInfo mkInfo, ulong utcTimeTicks) { throw new NotSupportedException(); }
        public void DeleteMarker(RepId repId, long markerId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                mStore.Replace(repository.Labels, GetLabel(repository, markerId), null);
            }
        }

        public void RenameMarker(RepId repId, long markerId, string newName)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                MarkerInfo label = GetLabel(repository, markerId);
                if (repository.Labels.Exists(lb => lb.Name == newName))
                    throw new CmException("MK_ALREADY_EXISTS", newName);

                label.Name = newName;
            }
        }

        // The label marks the changeset given instead of the one it marked.
        public void MarkChangeset(RepId repId, long markerId, long csetId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                GetLabel(repository, markerId).Changeset = repository.GetChangeset(csetId).ChangesetId;
            }
        }

        public MarkerInfo GetMarkerInfo(RepId repId, long markerId)
        {
            lock (mStore)
                return GetLabel(mStore.Get(repId), markerId);
        }

        // Null for a label that does not exist.
        public MarkerInfo GetMarkerInfoByName(RepId repId, string markerName)
        {
            lock (mStore)
                return mStore.Get(repId).Labels.Find(label => label.Name == markerName);
        }

        public MarkerInfo[] GetMarkerList(RepId repId) { throw new NotSupportedException(); }

        static MarkerInfo GetLabel(Repository repository, long markerId)
        {
            MarkerInfo result = repository.Labels.Find(label => label.Id == markerId);
            if (result == null)
                throw new CmException("LB_NOT_FOUND", markerId);

            return result;
        }

        readonly Store mStore;
    }
}
