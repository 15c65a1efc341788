/*
 * Pairs an untyped merged item with a change type and the id of its source revision. Type can be
 * reassigned later, while the item and source id stay fixed.
 */
using System;

namespace Codice.CM.Common
{
    [System.Serializable()]
    public class MergeChange
    {
        public object Item { get { return mItem; } }
        public long SourceRevisionId { get { return mSourceRevisionId; } }

        public MergeChangeType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public MergeChange(object item, long srcRevId, MergeChangeType type)
        {
            mItem = item;
            mType = type;
            mSourceRevisionId = srcRevId;
        }

        /// <summary>
        /// With no source revision, SourceRevisionId is Constants.NullId.
        /// </summary>
        public MergeChange(object item, MergeChangeType type)
        {
            mItem = item;
            mType = type;
            mSourceRevisionId = Constants.NullId;
        }

        object mItem;
        long mSourceRevisionId;
        MergeChangeType mType;
    }
}
