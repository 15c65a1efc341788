/*
 * Base for a merge conflict built from an optional source-side and an optional destination-side
 * difference. Accessors turn each side into an item id and a status string, falling back to -1 and
 * an empty string when that side is null. The repository is taken from whichever side has revision
 * info. Equals and GetHashCode use the same values, combined by GetCode into one string.
 */
using System;

namespace Codice.CM.Common.Merge
{
    [Serializable]
    public abstract class MergeConflict
    {
        /// <summary>
        /// The id is returned as object, so Equals compares ids with object.Equals. A null source
        /// side gives a boxed -1.
        /// </summary>
        public virtual object GetSrcItemId()
        {
            if (mSrcDiff == null)
            {
                return -1;
            }
            return mSrcDiff.ItemId;
        }

        public virtual string GetSrcStatusString()
        {
            if (mSrcDiff == null)
            {
                return string.Empty;
            }
            return mSrcDiff.Status.ToString();
        }

        public virtual object GetDstItemId()
        {
            if (mDstDiff == null)
            {
                return -1;
            }
            return mDstDiff.ItemId;
        }

        public virtual string GetDstStatusString()
        {
            if (mDstDiff == null)
            {
                return string.Empty;
            }
            return mDstDiff.Status.ToString();
        }

        /// <summary>
        /// The source side wins when it has revision info. The destination side is used only when
        /// the source side or its revision info is null, and RepId.Invalid only when neither side
        /// has one.
        /// </summary>
        public virtual RepId GetRepId()
        {
            if (mSrcDiff != null && mSrcDiff.RevInfo != null)
            {
                return mSrcDiff.RevInfo.RepId;
            }

            if (mDstDiff != null && mDstDiff.RevInfo != null)
            {
                return mDstDiff.RevInfo.RepId;
            }
            return RepId.Invalid;
        }

        /// <summary>
        /// Runtime types must match exactly, so two different conflict subclasses are never equal
        /// even with identical differences. On each side, both conflicts must either have no
        /// difference, or have one with the same status and item id. The repository is compared
        /// last.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            MergeConflict mergeConflict = obj as MergeConflict;
            if (mSrcDiff == null)
            {
                if (mergeConflict.SrcDiff != null)
                {
                    return false;
                }
            }
            else
            {
                if (mergeConflict.SrcDiff == null)
                {
                    return false;
                }
                if (mSrcDiff.Status != mergeConflict.mSrcDiff.Status)
                {
                    return false;
                }
                if (!GetSrcItemId().Equals(mergeConflict.GetSrcItemId()))
                {
                    return false;
                }
            }
            if (mDstDiff == null)
            {
                if (mergeConflict.DstDiff != null)
                {
                    return false;
                }
            }
            else
            {
                if (mergeConflict.DstDiff == null)
                {
                    return false;
                }
                if (mDstDiff.Status != mergeConflict.mDstDiff.Status)
                {
                    return false;
                }
                if (!GetDstItemId().Equals(mergeConflict.GetDstItemId()))
                {
                    return false;
                }
            }
            if (!GetRepId().Equals(mergeConflict.GetRepId()))
            {
                return false;
            }
            return true;
        }

        public Difference DstDiff
        {
            get
            {
                return mDstDiff;
            }
        }

        public Difference SrcDiff
        {
            get
            {
                return mSrcDiff;
            }
        }

        /// <summary>
        /// Hashes the GetCode string. That string is built from the same type, statuses, ids and
        /// repository that Equals compares, so equal conflicts hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            string code = GetCode();
            return code.GetHashCode();
        }

        /// <summary>
        /// Fields are the type, then each side's status after '#@' and its id after '#', then the
        /// repository. A null side contributes an empty status and -1.
        /// </summary>
        public string GetCode()
        {
            return string.Format("{0}#@{1}#{2}#@{3}#{4}#{5}",
                GetType(), GetSrcStatusString(), GetSrcItemId(),
                GetDstStatusString(), GetDstItemId(), GetRepId());
        }

        protected Difference mSrcDiff;
        protected Difference mDstDiff;
    }
}
