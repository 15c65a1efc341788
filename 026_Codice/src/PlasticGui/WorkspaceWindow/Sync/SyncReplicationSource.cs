/*
 * A replication source is a repository that belongs to a SyncView and keeps an ordered list of
 * replication targets. The list starts empty and grows through AddReplicationTarget or directly
 * through the Targets list.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class SyncReplicationSource : SyncPeer
    {
        public override SyncView SyncView
        {
            get { return mSyncView; }
        }

        public List<SyncReplicationTarget> Targets
        {
            get { return mReplicationTargets; }
        }

        public SyncReplicationSource(SyncView view, RepositorySpec repSpec) :
            base(repSpec)
        {
            mSyncView = view;

            mReplicationTargets = new List<SyncReplicationTarget>();
        }

        /// <summary>
        /// There is no null or duplicate check, so adding the same target twice lists it twice.
        /// </summary>
        public void AddReplicationTarget(SyncReplicationTarget target)
        {
            mReplicationTargets.Add(target);
        }

        SyncView mSyncView;

        List<SyncReplicationTarget> mReplicationTargets;
    }
}
