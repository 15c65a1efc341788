/*
 * Keeps one MountAddedDirsLoadedFromHead record per mount point. Each record is created the first
 * time it is requested and stays until it is removed explicitly. Callers can list the mount points
 * whose record holds data.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;

namespace Codice.Client.GameUI.Checkin
{
    public class AddedDirsLoadedFromHead
    {
        /// <summary>
        /// Get-or-create: a missing mount gets a new empty record that is stored immediately, so
        /// later calls for the same mount return the same instance and share its contents.
        /// </summary>
        internal MountAddedDirsLoadedFromHead GetMountAddedDirsLoadedFromHead(
            MountPointId mountId)
        {
            MountAddedDirsLoadedFromHead mountAddedDirsLoadedFromHead;

            if (!mAddedDirsLoadedFromHeadByMountId.TryGetValue(mountId,
                    out mountAddedDirsLoadedFromHead))
            {
                mountAddedDirsLoadedFromHead = new MountAddedDirsLoadedFromHead();
                mAddedDirsLoadedFromHeadByMountId.Add(
                    mountId, mountAddedDirsLoadedFromHead);
            }

            return mountAddedDirsLoadedFromHead;
        }

        internal void RemoveMountAddedDirsLoadedFromHead(MountPointId mountId)
        {
            mAddedDirsLoadedFromHeadByMountId.Remove(mountId);
        }

        /// <summary>
        /// Mounts whose record exists but is empty are skipped, so a record that was created on
        /// request but never filled does not appear in the result.
        /// </summary>
        internal List<MountPointId> GetMountPointsWithAddedDirsLoadedFromHead()
        {
            List<MountPointId> mountIds = new List<MountPointId>();
            foreach (KeyValuePair<MountPointId, MountAddedDirsLoadedFromHead> entry
                     in mAddedDirsLoadedFromHeadByMountId)
            {
                if (entry.Value.IsEmpty)
                    continue;

                mountIds.Add(entry.Key);
            }

            return mountIds;
        }

        Dictionary<MountPointId, MountAddedDirsLoadedFromHead> mAddedDirsLoadedFromHeadByMountId =
            new Dictionary<MountPointId, MountAddedDirsLoadedFromHead>();
    }
}
