/*
 * Pairs a change list with the item ids it holds in each mount point, for storing; IsNew starts
 * true.
 */
using System.Collections.Generic;

namespace Codice.Client.Commands
{
    public class ChangeListStoreInfo
    {
        public bool IsNew = true;
        public ChangeListInfo ChangeListInfo;
        public List<MountPointRack> PerMountPointChanges;
    }

    public class MountPointRack
    {
        public readonly Mount.MountPointId MountId;
        public List<long> Ids;

        /// <summary>
        /// Ids starts empty so a new rack can be filled at once, and MountId cannot change after
        /// construction.
        /// </summary>
        public MountPointRack(Mount.MountPointId mountId)
        {
            MountId = mountId;
            Ids = new List<long>();
        }
    }
}
