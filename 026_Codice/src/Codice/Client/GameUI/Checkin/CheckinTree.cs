/*
 * Describes one mount's part in a checkin: where it sits, the head it was built on, its changed
 * tree and any nested child checkins. A null `BrInfo` marks the tree as a shelve;
 * `CheckinConfirmer` then writes `bIsCommited`, `CreatedChangesetId` and `AfterCiTriggerError`.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;

using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinTree
    {
        public bool HasChildren
        {
            get { return Children != null && Children.Count > 0; }
        }

        public bool IsShelve
        {
            get { return BrInfo == null; }
        }

        public long GetBranchId() {
            return IsShelve ? -1 : BrInfo.Id;
        }

        public MountPointWithPath Mount;

        public RepositoryInfo RepInfo;

        public long HeadChangeset;

        public TreeChangedNode HeadChgTree;

        public BranchInfo BrInfo;

        public TreeChangedNode XlinkNode;

        public IList<CheckinTree> Children;

        public long CreatedChangesetId;
        internal bool bIsCommited;

        internal Exception AfterCiTriggerError;
    }
}
