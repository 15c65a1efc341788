/*
 * Identifies a directory by its mount id and item id, with a comparer so these pairs can serve as
 * set members or dictionary keys.
 */
using Codice.Client.Commands.Mount;
using System.Collections.Generic;

namespace Codice.Client.Common.GameUI
{
    public class FullyCheckedDirectory
    {
        public MountPointId MountId;
        public long ItemId;
    }

    public class FullyCheckedDirectoryComparer : IEqualityComparer<FullyCheckedDirectory>
    {
        public bool Equals(FullyCheckedDirectory x, FullyCheckedDirectory y)
        {
            return (x.ItemId == y.ItemId) && (x.MountId == y.MountId);
        }

        /// <summary>
        /// Only ItemId is hashed, so the same item under different mounts shares a hash, and Equals
        /// then tells the two apart by MountId.
        /// </summary>
        public int GetHashCode(FullyCheckedDirectory obj)
        {
            return obj.ItemId.GetHashCode();
        }
    }
}
