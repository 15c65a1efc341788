/*
 * Decides whether a workspace changed since the last check by combining a metadata check with
 * journal entries fetched from the local service. Build takes a tracker's saved journal state and
 * immediately fetches the entries since then, to bring the directory map and journal state up to
 * date. Each later Detected call repeats the fetch, advances the stored state and scans the new
 * entries for a relevant path. The map from directory file references to paths is stored by
 * reference from the tracker info. It is mutated in place as folders appear, move or disappear.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.Client.ChangeTrackerService;
using Codice.Client.ChangeTrackerService.Win32Api;
using Codice.Utils;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public class TrackerNewChangesInWk : INewChangesInWk
    {
        TrackerNewChangesInWk(
            string rootPath,
            USN_JOURNAL_DATA usnState,
            Dictionary<ulong, string> wkDirPathsByFileRef,
            ulong wkConfigDirRef,
            NewChangesInWkMetadata metadata,
            IIsRelevantNewChange isRelevantChange)
        {
            mRootPath = rootPath;
            mLastUsnState = usnState;
            mWkDirPathsByFileRef = wkDirPathsByFileRef;
            mWkConfigDirRef = wkConfigDirRef;
            mMetadata = metadata;
            mIsRelevantChange = isRelevantChange;
        }

        /// <summary>
        /// The initial UpdateState call only catches up and does not judge relevance. Changes made
        /// before Build therefore never make the first Detected return true.
        /// </summary>
        public static INewChangesInWk Build(
            WorkspaceChangeTracker wkJournal,
            NewChangesInWkMetadata newChangesInWkMetadata,
            IIsRelevantNewChange isRelevantChange)
        {
            WorkspaceChangeTracker.Info wkJournalInfo = wkJournal.GetJournalState();

            USN_JOURNAL_DATA usnState = UpdateState(
                wkJournalInfo.RootPath,
                wkJournalInfo.JournalState,
                wkJournalInfo.WkDirPathsByFileRef,
                wkJournalInfo.WkConfigDirRef);

            return new TrackerNewChangesInWk(
                wkJournalInfo.RootPath,
                usnState,
                wkJournalInfo.WkDirPathsByFileRef,
                wkJournalInfo.WkConfigDirRef,
                newChangesInWkMetadata,
                isRelevantChange);
        }

        /// <summary>
        /// Both checks run into locals before the OR. The journal fetch therefore happens, and the
        /// stored state advances, even when the metadata already reports a change.
        /// </summary>
        bool INewChangesInWk.Detected()
        {
            bool bChangesCM = mMetadata.Detect();
            bool bChangesWk = IsWorkspaceContentChanged();
            return bChangesCM || bChangesWk;
        }

        bool IsWorkspaceContentChanged()
        {
            // The lock keeps concurrent checks from changing the map while it is iterated. It also
            // stops them from interleaving the fetch and the update of mLastUsnState.
            lock (mWkDirPathsByFileRef)
            {
                JournalEntryResult usnEntriesResult = PlasticChangeTrackerService.GetUsnJournalEntries(
                    mRootPath,
                    mLastUsnState,
                    mWkDirPathsByFileRef.Keys,
                    mWkConfigDirRef);

                // The state advances before scanning, so these entries are not returned again even
                // when none of them turns out relevant.
                mLastUsnState = usnEntriesResult.UsnState;

                if (usnEntriesResult.UsnEntries.Count == 0)
                    return false;

                // Directory references are updated before the scan. A file inside a folder created
                // or moved in the same batch then resolves to a path instead of being skipped.
                UpdateWkDirRefs(
                    usnEntriesResult.UsnEntries, mWkDirPathsByFileRef);

                return ContainsRelevantNewChange(
                    usnEntriesResult.UsnEntries,
                    mWkDirPathsByFileRef,
                    mIsRelevantChange);
            }
        }

        /// <summary>
        /// Each entry resolves to its parent's path plus its name, and entries whose parent is not
        /// a tracked directory are skipped. The first relevant path ends the scan. Only consecutive
        /// repeats of an irrelevant path skip Check. Example: three entries for dir\a.txt then one
        /// for dir\b.txt call Check twice if a.txt is not relevant.
        /// </summary>
        static bool ContainsRelevantNewChange(
            List<UsnEntry> usnEntries,
            Dictionary<ulong, string> wkDirPathsByFileRef,
            IIsRelevantNewChange isRelevantChange)
        {
            string lastRelevantPath = null;
            foreach (UsnEntry entry in usnEntries)
            {
                string parentDir;
                if (!wkDirPathsByFileRef.TryGetValue(
                    entry.ParentFileReferenceNumber, out parentDir))
                    continue;

                string fullPath = Path.Combine(parentDir, entry.Name);
                if (fullPath.Equals(lastRelevantPath))
                    continue;

                if (isRelevantChange.Check(fullPath))
                    return true;

                lastRelevantPath = fullPath;
            }

            return false;
        }

        /// <summary>
        /// Same fetch as a check but without the relevance scan. It returns the new state for the
        /// caller to keep.
        /// </summary>
        static USN_JOURNAL_DATA UpdateState(
            string rootPath,
            USN_JOURNAL_DATA usnState,
            Dictionary<ulong, string> wkDirPathsByFileRef,
            ulong wkConfigDirRef)
        {
            JournalEntryResult usnEntriesResult = PlasticChangeTrackerService.GetUsnJournalEntries(
                rootPath, usnState, wkDirPathsByFileRef.Keys, wkConfigDirRef);

            if (usnEntriesResult.UsnEntries.Count > 0)
                UpdateWkDirRefs(usnEntriesResult.UsnEntries, wkDirPathsByFileRef);

            return usnEntriesResult.UsnState;
        }

        /// <summary>
        /// Keeps the map in step with folder entries, in list order. An old-name or delete entry
        /// removes the reference, and that check runs first, so it wins when both kinds of bits are
        /// present. A new-name or create entry then adds the folder under its parent's current
        /// path. A folder renamed from a to b therefore leaves on the old-name entry and returns as
        /// b on the new-name entry. A folder whose parent is not tracked is left out, and later
        /// entries beneath it stay unresolved.
        /// </summary>
        static void UpdateWkDirRefs(List<UsnEntry> usnEntries, Dictionary<ulong, string> wkDirPathsByFileRef)
        {
            foreach (UsnEntry entry in usnEntries)
            {
                if (!entry.IsFolder)
                    continue;

                if (ReasonChecker.IsMovedSrc(entry.Reason) ||
                    ReasonChecker.IsDeleted(entry.Reason))
                {
                    wkDirPathsByFileRef.Remove(entry.FileReferenceNumber);
                    continue;
                }

                if (!ReasonChecker.IsMovedDst(entry.Reason) &&
                    !ReasonChecker.IsAdded(entry.Reason))
                    continue;

                string parentDir;
                if (!wkDirPathsByFileRef.TryGetValue(
                    entry.ParentFileReferenceNumber, out parentDir))
                    continue;

                wkDirPathsByFileRef[entry.FileReferenceNumber] = Path.Combine(parentDir, entry.Name);
            }
        }

        readonly string mRootPath;

        /// <summary>
        /// Not readonly because it is replaced after every fetch and sent as the starting point of
        /// the next request.
        /// </summary>
        USN_JOURNAL_DATA mLastUsnState;

        /// <summary>
        /// Sent as the ignored reference in every entries request.
        /// </summary>
        readonly ulong mWkConfigDirRef;
        readonly Dictionary<ulong, string> mWkDirPathsByFileRef;
        readonly NewChangesInWkMetadata mMetadata;
        readonly IIsRelevantNewChange mIsRelevantChange;
    }
}
