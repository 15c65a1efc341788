/*
 * Pairs a difference with the mount it belongs to and optional merge information for the item.
 */
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands
{
    public class ClientDiff
    {
        public MountPointWithPath Mount;
        public Difference Diff;
        public ItemDiffMerge ItemMerge;

        public ClientDiff(
            MountPointWithPath mount,
            Difference diff,
            ItemDiffMerge itemMerge)
        {
            Mount = mount;
            Diff = diff;
            ItemMerge = itemMerge;
        }

        /// <summary>
        /// A null ItemMerge, a null merge list or an empty one all give false; only at least one
        /// merge gives true.
        /// </summary>
        public bool HasRelatedMerges()
        {
            return ItemMerge != null &&
                ItemMerge.Merges != null &&
                ItemMerge.Merges.Count > 0;
        }
    }
}
