// Stand-in for the version-control server's label (marker) handler: labels changesets of the store's repositories
// and finds a label by its name; the other calls are not served.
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
                    throw new CmException("LABEL_ALREADY_EXISTS", mkInfo.Name);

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
        public void DeleteMarker(RepId repId, long markerId) { throw new NotSupportedException(); }
        public void RenameMarker(RepId repId, long markerId, string newName) { throw new NotSupportedException(); }
        public void MarkChangeset(RepId repId, long markerId, long csetId) { throw new NotSupportedException(); }
        public MarkerInfo GetMarkerInfo(RepId repId, long markerId) { throw new NotSupportedException(); }
        // Null for a label that does not exist.
        public MarkerInfo GetMarkerInfoByName(RepId repId, string markerName)
        {
            lock (mStore)
                return mStore.Get(repId).Labels.Find(label => label.Name == markerName);
        }

        public MarkerInfo[] GetMarkerList(RepId repId) { throw new NotSupportedException(); }

        readonly Store mStore;
    }
}
