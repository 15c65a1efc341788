/*
 * Serializable data carriers for replication: source descriptions, operation and log entries,
 * replication parameters, pending changesets, branch heads and candidate lists, and per-branch
 * sync status. Nearly all are plain public fields. The only logic is IsPartialReplicationPackage
 * and the timestamp properties of ReplicationLogEntryInfo and SyncBranchInfo, which keep time as
 * UTC ticks in an unsigned field.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Replication
{
    [Serializable]
    public class ReplicatedChildLink
    {
        public long ObjectId;
        public long ParentId;
    }

    [Serializable]
    public class ReplicationSourceInfo
    {
        public long Id;
        public string Server;
        public string RepositoryName;
        public Guid GUID;
    }

    [Serializable]
    public class ReplicationOperationInfo
    {
        public ReplicationSourceInfo Source;
        public RepId RepId;
        public bool bPackage = false;
    }

    [Serializable]
    public class ReplicationLogEntryInfo
    {
        public long Id;
        public ReplicationSourceInfo Source;
        public bool bPackage = false;
        public SEID Owner;
        public long FIdOwner;

        /// <summary>
        /// Zero ticks mean no time was set and return DateTime.MinValue directly. Any other value
        /// is read as UTC and converted to local time.
        /// </summary>
        public DateTime LocalTimeStamp
        {
            get
            {
                if (mUtcTicks == 0)
                    return DateTime.MinValue;
                return new DateTime((long)mUtcTicks).ToLocalTime();
            }
        }

        /// <summary>
        /// The getter has no zero check, but 0 ticks is DateTime.MinValue anyway. The setter stores
        /// value.Ticks unconverted, so a UTC time must be passed for LocalTimeStamp to be right.
        /// </summary>
        public DateTime UtcTimeStamp
        {
            get { return new DateTime((long)mUtcTicks); }
            set { mUtcTicks = (ulong)value.Ticks; }
        }

        /// <summary>
        /// DateTime ticks are never negative, so the casts between long and ulong keep the value.
        /// </summary>
        ulong mUtcTicks = 0;
    }

    [Serializable]
    public class ReplicationParameters
    {
        public long[] MissingCs;

        /// <summary>
        /// -1 marks an unset changeset; IsPartialReplicationPackage only counts values of 0 or
        /// more.
        /// </summary>
        public long BaseChangeset = -1;

        public long StartChangeset = -1;
        public long EndChangeset = -1;

        public bool FetchAcls;

        public bool CreatePackage = false;

        /// <summary>
        /// True only when creating a package with at least one bound set: CreatePackage with
        /// StartChangeset 10 and EndChangeset -1 is partial, the same bounds without CreatePackage
        /// are not.
        /// </summary>
        public bool IsPartialReplicationPackage()
        {
            return CreatePackage && (StartChangeset >= 0 || EndChangeset >= 0);
        }
    }

    [Serializable]
    public class PendingChangesets
    {
        public ChangesetInfo[] Incoming;
        public ChangesetInfo[] Outgoing;
    }

    [Serializable]
    public class BranchesHeadsData
    {
        public IList<BranchHead> Heads;
    }

    [Serializable]
    public class BranchHead
    {
        public Guid Branch;
        public Guid Changeset;
    }

    [Serializable]
    public class CandidateLabels
    {
        public Guid Label;
        public Guid Changeset;
    }

    [Serializable]
    public class BranchCandidates
    {
        public Guid Branch;
        public IList<Guid> Changesets;
    }

    [Serializable]
    public class SyncNewObjectsInfoRequest
    {
        public IList<Guid> Branches;
        public IList<Guid> NewBranches;
    }

    [Serializable]
    public class SyncNewObjectsInfoResponse
    {
        public IList<SyncBranchInfo> Branches;
        public IList<NewSyncBranchInfo> NewBranches;
    }

    [Serializable]
    public class NewSyncBranchInfo
    {
        public SyncBranchInfo Branch;
        public IList<Guid> Changesets;
    }

    [Serializable]
    public class SyncBranchInfo : ObjectInfo
    {
        /// <summary>
        /// Same tick scheme as ReplicationLogEntryInfo: zero gives DateTime.MinValue, anything else
        /// is read as UTC and converted to local time.
        /// </summary>
        public DateTime LocalTimeStamp
        {
            get
            {
                if (mUtcTicks == 0)
                    return DateTime.MinValue;
                return new DateTime((long)mUtcTicks).ToLocalTime();
            }
        }

        public DateTime UtcTimeStamp
        {
            get { return new DateTime((long)mUtcTicks); }
            set { mUtcTicks = (ulong)value.Ticks; }
        }

        public string Comment;
        public Guid GUID;
        public string Name;

        ulong mUtcTicks = 0;
    }

    [Serializable]
    public class ReplicationSyncStatus
    {
        public ReplicationSourceInfo Source;
        public IList<PendingBranch> Branches;
    }

    [Serializable]
    public class PendingBranch
    {
        public SyncBranchInfo Branch;
        public IList<Guid> IncommingChangesets;
        public IList<Guid> OutgoingChangesets;
    }

    [Serializable]
    public class BranchesFilter
    {
        public IList<Guid> IncludedBranches;
        public IList<Guid> ExcludedBranches;
    }

    [Serializable]
    public class PushedFile
    {
        public long DstRevId;
        public RevisionInfo SrcRevInfo;
    }
}
