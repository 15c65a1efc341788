/*
 * Indexes a tree of changed nodes by mount id and then by item id, so status code can find a
 * node's pending change without walking the tree. Build walks the change tree once, recursively,
 * and switches to a derived mount id whenever a node is xlinked. GetEntry then looks up by mount
 * id and the revision's item id, returning null when either is unknown. The index is never changed
 * after Build.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Status
{
    public class StatusChangedCache
    {
        private StatusChangedCache(Dictionary<MountPointId, Dictionary<long, Entry>> cache)
        {
            mCache = cache;
        }

        public static StatusChangedCache Build(MountPointId mountId, TreeChangedNode changedTree)
        {
            return new StatusChangedCache(BuildChangedCache(mountId, changedTree));
        }

        internal Entry GetEntry(MountPointId mountId, RevisionInfo revInfo)
        {
            Dictionary<long, Entry> mountEntries;
            // Null means the item has no pending change on that mount.
            if (!mCache.TryGetValue(mountId, out mountEntries))
                return null;

            Entry entry;
            if (mountEntries.TryGetValue(revInfo.ItemId, out entry))
                return entry;

            return null;
        }

        static Dictionary<MountPointId, Dictionary<long, Entry>> BuildChangedCache(
            MountPointId mountId, TreeChangedNode chg)
        {
            Dictionary<MountPointId, Dictionary<long, Entry>> changedCache =
                new Dictionary<MountPointId, Dictionary<long, Entry>>();

            FillChangedCache(mountId, chg, changedCache);

            return changedCache;
        }

        static void FillChangedCache(
            MountPointId mountId,
            TreeChangedNode chg,
            Dictionary<MountPointId, Dictionary<long, Entry>> changedCache)
        {
            if (chg == null)
                return;

            // A moved-source node is skipped together with its whole subtree. The same is true of
            // a node without RevInfo.
            if (chg.MovedSrc)
                return;

            if (chg.RevInfo == null)
                return;

            // The xlinked node and all its descendants are filed under a mount id built from the
            // xlink guid and the parent mount id.
            if (chg.Xlinked)
                mountId = MountPointId.BuildForXlink(chg.ClientXLink.GUID, mountId);

            Dictionary<long, Entry> mountEntries;
            if (!changedCache.TryGetValue(mountId, out mountEntries))
            {
                mountEntries = new Dictionary<long, Entry>();
                changedCache.Add(mountId, mountEntries);
            }

            // Dictionary.Add throws on a duplicate key, so an item id may appear only once per
            // mount in the change tree.
            mountEntries.Add(
                chg.RevInfo.ItemId,
                new Entry(chg.Status, chg.RevInfo, chg.ReplacedRevInfo));

            if (!chg.HasChildren)
                return;

            foreach (TreeChangedNode child in chg.Children)
                FillChangedCache(mountId, child, changedCache);
        }

        internal class Entry
        {
            internal readonly RevisionInfo RevInfo;
            internal readonly RevisionInfo ReplacedRevInfo;

            internal bool Added { get { return mStatus == TreeNodeStatus.Added; } }
            internal bool Copied { get { return mStatus == TreeNodeStatus.Copied; } }
            /// <summary>
            /// Replaced depends only on a replaced revision being present, whatever the status.
            /// SimpleCopied is a Copied status with no replaced revision.
            /// </summary>
            internal bool Replaced { get { return ReplacedRevInfo != null; } }
            internal bool SimpleCopied { get { return mStatus == TreeNodeStatus.Copied && ReplacedRevInfo == null; } }

            internal Entry(
                TreeNodeStatus status,
                RevisionInfo revInfo,
                RevisionInfo replacedRevInfo)
            {
                mStatus = status;
                RevInfo = revInfo;
                ReplacedRevInfo = replacedRevInfo;
            }

            readonly TreeNodeStatus mStatus;
        }

        readonly Dictionary<MountPointId, Dictionary<long, Entry>> mCache;
    }
}
