/*
 * Wraps a ChangesetInfo as a tree node whose id properties read through to it, while Children and
 * Parent are public links left for callers to fill.
 */
using System;
using System.Collections;

namespace Codice.CM.Common
{
    [Serializable]
    public class ChangesetTreeNode
    {
        public ChangesetTreeNode(ChangesetInfo csetInfo)
        {
            mChangesetInfo = csetInfo;
        }

        public long Id { get { return mChangesetInfo.Id; } }
        public Guid GUID { get { return mChangesetInfo.GUID; } }
        public long ChangesetId { get { return mChangesetInfo.ChangesetId; } }
        public long ParentId { get { return mChangesetInfo.ParentId; } }

        ChangesetInfo mChangesetInfo;

        public IList Children;
        public ChangesetTreeNode Parent;
    }
}
