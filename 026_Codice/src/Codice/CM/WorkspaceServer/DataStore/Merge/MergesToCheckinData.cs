/*
 * Holds in memory the pending merge links for each mount point, with no duplicate link within a
 * mount. MergesToCheckinDataStore fills it from the plastic.merges file and writes it back,
 * removing entries between those steps.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public class MergesToCheckinData
    {
        public void AddMerge(
            MountPoint mount, PendingMergeLink pendingMerge)
        {
            IList<PendingMergeLink> plasticMerges;

            if (!mMerges.TryGetValue(mount, out plasticMerges))
            {
                plasticMerges = new List<PendingMergeLink>();
                mMerges.Add(mount, plasticMerges);
            }

            // Links are compared by Contains, which uses Equals, so adding an equal link twice
            // keeps a single copy.
            if (plasticMerges.Contains(pendingMerge))
                return;

            plasticMerges.Add(pendingMerge);
        }

        /// <summary>
        /// Returns null for an unknown mount, otherwise a copy, so changes to the returned list do
        /// not affect the stored one.
        /// </summary>
        public List<PendingMergeLink> GetMerges(MountPoint mount)
        {
            IList<PendingMergeLink> mountMerges;

            if (!mMerges.TryGetValue(mount, out mountMerges))
                return null;

            return new List<PendingMergeLink>(mountMerges);
        }

        internal void RemoveMountMerges(MountPoint mount)
        {
            mMerges.Remove(mount);
        }

        /// <summary>
        /// Mounts are matched by their Id; a mount whose list ends up empty keeps its key, and Save
        /// then writes no line for it.
        /// </summary>
        internal void RemoveMerges(
            Dictionary<MountPointId, List<PendingMergeLink>> mergesToClean)
        {
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> entry in mMerges)
            {
                List<PendingMergeLink> links;

                if (!mergesToClean.TryGetValue(entry.Key.Id, out links))
                    continue;

                for (int i = entry.Value.Count - 1; i >= 0; i--)
                {
                    if (!links.Contains(entry.Value[i]))
                        continue;

                    entry.Value.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Copies the dictionary, but the link lists are shared with this instance.
        /// </summary>
        internal Dictionary<MountPoint, IList<PendingMergeLink>> GetAllMerges()
        {
            return new Dictionary<MountPoint, IList<PendingMergeLink>>(mMerges);
        }

        internal ICollection<MountPoint> GetMountPoints()
        {
            List<MountPoint> mountPoints = new List<MountPoint>();

            mountPoints.AddRange(mMerges.Keys);

            return mountPoints;
        }

        Dictionary<MountPoint, IList<PendingMergeLink>> mMerges =
            new Dictionary<MountPoint, IList<PendingMergeLink>>();
    }
}
