using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    /// <summary>
    /// Acts as a data structure keeping track of changes that must be ignored in a checkin operation.
    /// That can be due to fail file checks in the server or through inherited operation like a
    /// conflict checking operation before the checkin.
    /// </summary>
    public class IgnoredChanges
    {
        /// <summary>
        /// True only while no item has ever been added.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return mIgnoredItems.Count == 0;
            }
        }

        /// <summary>
        /// A null list is accepted and ignores nothing.
        /// </summary>
        public void IgnoreItemsInDiscarededConflics(IList<CheckinConflict> discardedconflicts)
        {
            if (discardedconflicts == null)
                return;

            foreach (CheckinConflict dc in discardedconflicts)
                AddIgnoredItem(dc.Mount.Id, dc.ItemId);
        }

        /// <summary>
        /// The item (a change node) was filtered in a specific mount point, not means that
        /// it was also filtered in some other mount point that uses some part of the same repository path.
        /// This is the reason why the mount point was added here both to filter out the proper change node.
        ///
        /// Example of use case:
        /// The same repository has two mount points... and the user is checking in from the first one.
        /// There're two changes, one in the first mount point that is filtered out by the user... and
        /// another one in the second mount point (to the same repository item mounted in two different places)
        /// and both changes are nodes that points to the same repository itemId... so both change nodes are the same
        /// for our code (if no mount point is taken into account when checking if the node must be filtered out)
        /// because they have the same itemId... and the second one must NOT be removed.
        /// </summary>
        public void AddIgnoredItem(MountPointId mountId, object itemId)
        {
            // Adding the same item and mount twice stores the mount twice; lookups still answer
            // the same.
            List<MountPointId> mountsInWhichItemIsIgnored;
            
            if (!mIgnoredItems.TryGetValue(itemId, out mountsInWhichItemIsIgnored))
            {
                mountsInWhichItemIsIgnored = new List<MountPointId>();
                mIgnoredItems.Add(itemId, mountsInWhichItemIsIgnored);
            }

            mountsInWhichItemIsIgnored.Add(mountId);
        }

        /// <summary>
        /// The item (a change node) must be ignored only in some mount points, and we must know on
        /// which mount point the node is... because the item in the node could be ignored in other
        /// mount points. That's why the mount point of the node is checked using the proper mount information.
        /// </summary>
        public bool IsIgnored(TreeChangedNode chg)
        {
            List<MountPointId> mountsInWhichItemIsIgnored;

            if (!mIgnoredItems.TryGetValue(chg.ItemId, out mountsInWhichItemIsIgnored))
                return false;

            // The match needs both item id and mount, so an item ignored in one mount stays live
            // in another.
            MountPointId chgMountId = TreeChangedMountPointResolver.GetMountPointId(chg);

            foreach (MountPointId mountId in mountsInWhichItemIsIgnored)
            {
                if (mountId.Equals(chgMountId))
                    return true;
            }

            return false;
        }

        Dictionary<object, List<MountPointId>> mIgnoredItems = new Dictionary<object, List<MountPointId>>();
    }
}
