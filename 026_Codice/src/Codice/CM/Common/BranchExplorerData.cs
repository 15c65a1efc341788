/*
 * Holds four lists of branches, changesets, merge links and labels as plain public-field records
 * with no behaviour of their own. Records point at each other through numeric ids such as BrId,
 * ParentBrId, ParentCsetId and CsetId. Merge links use split 64-bit GUID halves instead, so
 * consumers must join the lists themselves.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class BranchExplorerData
    {
        public List<Branch> Branches;
        public List<Changeset> Changesets;
        public List<MergeLink> MergeLinks;
        public List<Label> Labels;

        public class Branch : IBranchNameResolverData
        {
            public long BrId;
            public long GuidHigh;
            public long GuidLow;

            public string FullName;
            public DateTime TimeStamp;
            public long ParentBrId;
            public long HeadCset;

            long IBranchNameResolverData.BranchId { get { return BrId; } }
            long IBranchNameResolverData.ParentBranchId { get { return ParentBrId; } }

            /// <summary>
            /// Setting BranchName through the interface overwrites FullName, so a name resolver
            /// working through IBranchNameResolverData renames this record in place.
            /// </summary>
            string IBranchNameResolverData.BranchName
            {
                get { return FullName; }
                set { FullName = value; }
            }
        }

        public class Changeset
        {
            public long CsetId;
            public long ObjectId;
            public string ReplicationSourceRepServer;
            public string ReplicationSourceRepName;
            public long GuidHigh;
            public long GuidLow;

            public DateTime TimeStamp;
            public long BrId;
            public long ParentCsetId;
            public string SeidData;
        }

        public class MergeLink
        {
            public long GuidHigh;
            public long GuidLow;

            /// <summary>
            /// Link endpoints are GUID halves, not changeset ids, so matching a link to changesets
            /// means comparing both GuidHigh and GuidLow.
            /// </summary>
            public long SourceGuidHigh;
            public long SourceGuidLow;
            public long DestinationGuidHigh;
            public long DestinationGuidLow;
            public string Name;
        }

        public class Label
        {
            public long LabelId;
            public string Name;
            public long BrId;
            public long GuidHigh;
            public long GuidLow;
            public long CsetId;
        }
    }
}
