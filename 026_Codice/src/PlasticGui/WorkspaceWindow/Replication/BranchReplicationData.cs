/*
 * Carries the settings and outcome of replicating one branch. Only BranchInfo is guarded by a
 * lock. ReplicationRunner fills it in on its worker thread when it is null, while its progress
 * loop reads it. The other fields are plain public fields.
 */
#region

using System;
using Codice.CM.Common;
using Codice.Client.BaseCommands.Replication;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public class BranchReplicationData
    {
        public ReplicationType Type;
        public RepositorySpec SourceRepSpec;
        public RepositorySpec DestinationRepSpec;
        public Guid GUID;
        public bool Result;
        public FetchOptions FetchOptions;

        public BranchInfo BranchInfo
        {
            get
            {
                lock (mLock)
                {
                    return mBranchInfo;
                }
            }
            set
            {
                lock (mLock)
                {
                    mBranchInfo = value;
                }
            }
        }

        object mLock = new object();
        BranchInfo mBranchInfo;
    }
}
