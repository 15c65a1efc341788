/*
 * Summarises how an item was affected by merges. The constructor folds the merge list into a flag
 * set, SetModifiedOnBranch adds one more flag, and the Is properties each test a single flag. The
 * copied revision is stored apart and is not taken from the merge list.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class ItemDiffMerge
    {
        /// <summary>
        /// Each flag is its own power of two, so several can be combined in one value; None is
        /// zero.
        /// </summary>
        public enum ItemMergeType
        {
            None = 0,
            ModifiedOnBranch = 1 << 0,
            Merged = 1 << 1,
            Replaced = 1 << 2,
            Copied = 1 << 3
        }

        public List<RevisionMerge> Merges { get { return mRevisionMerges; } }
        public RevisionInfo CopiedRevision { get { return mCopiedRevision; } }

        public bool IsCopied { get { return IsOfType(ItemMergeType.Copied); } }
        public bool IsReplaced { get { return IsOfType(ItemMergeType.Replaced); } }
        public bool IsMerged { get { return IsOfType(ItemMergeType.Merged); } }
        public bool IsModifiedOnBranch { get { return IsOfType(ItemMergeType.ModifiedOnBranch); } }

        /// <summary>
        /// A null list makes GetRevisionMergeTypes throw, since it loops over the list.
        /// </summary>
        public ItemDiffMerge(List<RevisionMerge> revisionMerges)
        {
            mRevisionMerges = revisionMerges;
            mType = GetRevisionMergeTypes(revisionMerges);
        }

        public void SetModifiedOnBranch()
        {
            mType |= ItemMergeType.ModifiedOnBranch;
        }

        public void SetCopiedRevision(RevisionInfo revInfo)
        {
            mCopiedRevision = revInfo;
        }

        /// <summary>
        /// Checks that every bit of the given flag is set. With Merged and Copied set (value 10),
        /// asking for Replaced gives 10 &amp; 4 = 0, so false.
        /// </summary>
        bool IsOfType(ItemMergeType type)
        {
            return ((mType & type) == type);
        }

        /// <summary>
        /// OR-combines one flag per Copied, Replaced or Merged entry; repeats leave the value
        /// unchanged, other merge types are skipped, and an empty list yields None.
        /// ModifiedOnBranch never comes from here.
        /// </summary>
        ItemMergeType GetRevisionMergeTypes(List<RevisionMerge> revisionMerges)
        {
            ItemMergeType type = ItemMergeType.None;

            foreach (RevisionMerge serverMerge in revisionMerges)
            {
                switch(serverMerge.Type)
                {
                    case MergeChangeType.Copied:
                        type = type | ItemMergeType.Copied;
                        break;
                    case MergeChangeType.Replaced:
                        type = type | ItemMergeType.Replaced;
                        break;
                    case MergeChangeType.Merged:
                        type = type | ItemMergeType.Merged;
                        break;
                }
            }

            return type;
        }

        ItemMergeType mType;
        List<RevisionMerge> mRevisionMerges;
        RevisionInfo mCopiedRevision;
    }
}
