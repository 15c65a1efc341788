using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class ChangesetInfo : RepObjectInfo
    {
        public long ChangesetId = Constants.NullId;
        public long BranchId = Constants.NullId;
        public long ParentId = Constants.NullId;
        public long RootRevId = Constants.NullId;

        /// <summary>
        /// False while the changeset still waits for part of its data (a replication in
        /// progress).
        /// </summary>
        public bool bIsComplete = true;
    }
}
