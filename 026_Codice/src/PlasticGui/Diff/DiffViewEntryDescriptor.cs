/*
 * Identifies a diff entry by the item, revision and repository ids of one of its revisions.
 * Comparing these descriptors tells whether two entries point at the same revision.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Diff
{
    public class DiffViewEntryDescriptor
    {
        /// <summary>
        /// -1 marks an id that was never set, which is the value in a descriptor built without
        /// FromDiffViewEntry.
        /// </summary>
        public long ItemId = -1;
        public long RevId = -1;
        public RepId RepId;

        public static DiffViewEntryDescriptor FromDiffViewEntry(
            DiffViewEntry entry)
        {
            if (entry.Left == null &&
                entry.Right == null)
                return null;

            // Entries of type OnlyLeft use the left revision; every other type uses the right one.
            // Null comes back when both sides are null or the chosen side has no revision.
            RevisionInfo revision = entry.Type == EnumCodeReviewEntryType.OnlyLeft ?
                entry.Left.Revision : entry.Right.Revision;

            if (revision == null)
                return null;

            return new DiffViewEntryDescriptor()
            {
                ItemId = revision.ItemId,
                RevId = revision.Id,
                RepId = revision.RepId
            };
        }

        public bool Equals(DiffViewEntryDescriptor other)
        {
            return ItemId == other.ItemId
                && RevId == other.RevId
                && RepId.Equals(other.RepId);
        }
    }
}
