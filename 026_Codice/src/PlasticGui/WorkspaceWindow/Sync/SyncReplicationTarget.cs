/*
 * A replication target is a repository tied to a source, which it requires. It takes its SyncView
 * from that source instead of storing one, and it keeps a list of excluded branch GUIDs that
 * starts empty and is filled through the returned list.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class SyncReplicationTarget : SyncPeer
    {
        public override SyncView SyncView
        {
            // Because this delegates to the source, a target always reports the same view as its
            // source.
            get { return mReplicationSource.SyncView; }
        }

        public SyncReplicationSource SyncReplicationSource
        {
            get { return mReplicationSource; }
        }

        public List<Guid> ExcludedBranches
        {
            get { return mExcludedBranches; }
        }

        public SyncReplicationTarget(
            SyncReplicationSource source,
            RepositorySpec repSpec)
           : base(repSpec)
        {
            if (source == null)
                throw new ArgumentNullException("Replication source");

            mReplicationSource = source;
        }

        SyncReplicationSource mReplicationSource;

        List<Guid> mExcludedBranches = new List<Guid>();
    }
}
