/*
 * Sorts diff entries into per-kind lists: changed, protection-only changed, added, deleted, moved
 * and merged. It also keeps one flat list in insertion order, which backs Count, enumeration and
 * GetFirstRepositorySpec. Entries tied to a merge link go into MergedDifferenceSet groups keyed by
 * link id and repository spec, each created on first use. The adapter built in the constructor
 * turns client Differences into entries, and CalculateReplaceMoved later uses it to give moved
 * code-review entries the sides of the matching changed entry. CreateCopy duplicates the
 * containers but shares the entries, the merge groups and the adapter.
 */
using System.Collections;
using System.Collections.Generic;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;

namespace PlasticGui.Diff
{
    public class DiffViewDifferencesSet : IEnumerable
    {
        /// <summary>
        /// Returns the dictionary's live value view, so groups created by later AddMerge* calls
        /// appear in it without re-reading the property.
        /// </summary>
        public IEnumerable<MergedDifferenceSet> Merges
        {
            get { return mMergedDiffs.Values; }
        }

        public List<DiffViewEntry> Merged;
        public List<DiffViewEntry> Changed;
        public List<DiffViewEntry> Added;
        public List<DiffViewEntry> Moved;
        public List<DiffViewEntry> Deleted;
        public List<DiffViewEntry> FsProtectionChanged;
        public List<RefactorDifferencesSet> RefactorGroups;

        /// <summary>
        /// Counts every entry added through any Add method, merge-group entries included, so it can
        /// exceed the combined size of the public top-level lists.
        /// </summary>
        public int Count { get { return mRawListOfChanges.Count; } }

        public DiffViewDifferencesSet(
            WorkspaceInfo wkInfo,
            BranchResolver brResolver)
        {
            Merged = new List<DiffViewEntry>();
            Changed = new List<DiffViewEntry>();
            Added = new List<DiffViewEntry>();
            Moved = new List<DiffViewEntry>();
            Deleted = new List<DiffViewEntry>();
            FsProtectionChanged = new List<DiffViewEntry>();
            RefactorGroups = new List<RefactorDifferencesSet>();
            mRawListOfChanges = new List<DiffViewEntry>();

            // The workspace client path is passed only when wkInfo is non-null; CreateCopy builds
            // with null arguments and then replaces this adapter with the source's.
            mAdapter = new DiffViewEntryClientDiffAdapter(
                    brResolver,
                    new FileTypeChecker(
                        GlobalConfig.Instance,
                        wkInfo,
                        true),
                    wkInfo == null ? null : wkInfo.ClientPath);
        }

        /// <summary>
        /// Builds an entry through the adapter and attaches the mount-with-path and the original
        /// Difference to it; the entry is not added to any list here, so the caller still has to
        /// pass it to an Add method.
        /// </summary>
        public DiffViewEntry CreateCodeReviewEntryFromDiff(
            MountPointWithPath mountPointWithPath,
            Difference diff)
        {
            DiffViewEntry entry = mAdapter.Adapt(mountPointWithPath.Mount, diff);

            entry.MountPointWithPath = mountPointWithPath;
            entry.Difference = diff;

            return entry;
        }

        /// <summary>
        /// An entry goes to FsProtectionChanged only when OnlyFsProtectionChanged holds, otherwise
        /// to Changed; in both cases it is also recorded in the flat list so Count and enumeration
        /// include it.
        /// </summary>
        public void AddChanged(DiffViewEntry entry)
        {
            if (OnlyFsProtectionChanged(entry))
            {
                FsProtectionChanged.Add(entry);
                mRawListOfChanges.Add(entry);
            }
            else
            {
                Changed.Add(entry);
                mRawListOfChanges.Add(entry);
            }
        }

        public void AddAdded(DiffViewEntry entry)
        {
            Added.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        public void AddDeleted(DiffViewEntry entry)
        {
            Deleted.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        public void AddMoved(DiffViewEntry entry)
        {
            Moved.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        public void AddMerged(DiffViewEntry entry)
        {
            Merged.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        /// <summary>
        /// Merge adds are grouped by link and repository; branchName is stored only when the group
        /// is first created, so a later call with the same link and repSpec but another branch name
        /// keeps the first name.
        /// </summary>
        public void AddMergeAdded(
            LinkRealizationInfo link,
            DiffViewEntry entry,
            string branchName)
        {
            MergedDifferenceSet mergedSet = GetMergedDiffSet(link, entry.RepSpec, branchName);
            mergedSet.MergeAdded.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        /// <summary>
        /// Only MovedCodeReviewEntry items are touched. Each is looked up in the adapter by mount
        /// and right revision, and when a changed entry exists its Left and Right replace the moved
        /// entry's sides in place. The same object may also sit in Moved, so the change is seen
        /// there too; items with no match are left as they were.
        /// </summary>
        public void CalculateReplaceMoved()
        {
            foreach (var item in mRawListOfChanges)
            {
                if (item as MovedCodeReviewEntry == null)
                {
                    continue;
                }

                var changedRevision = item.Right.Revision;
                var mount = item.Mount;

                var changedEntry = mAdapter.GetChanged(mount, changedRevision);

                if (changedEntry == null)
                {
                    continue;
                }

                item.Left = changedEntry.Left;
                item.Right = changedEntry.Right;

            }

        }

        /// <summary>
        /// Same grouping rule as AddMergeAdded, filling the group's MergeChanged list.
        /// </summary>
        public void AddMergeChanged(
            LinkRealizationInfo link,
            DiffViewEntry entry,
            string branchName)
        {
            MergedDifferenceSet mergedSet = GetMergedDiffSet(link, entry.RepSpec, branchName);
            mergedSet.MergeChanged.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        /// <summary>
        /// This overload fills the per-link group's Merged list, not the top-level Merged list used
        /// by the single-argument AddMerged.
        /// </summary>
        public void AddMerged(
            LinkRealizationInfo link,
            DiffViewEntry entry,
            string branchName)
        {
            MergedDifferenceSet mergedSet = GetMergedDiffSet(link, entry.RepSpec, branchName);
            mergedSet.Merged.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        public void AddMergeMoved(
            LinkRealizationInfo link,
            DiffViewEntry entry,
            string branchName)
        {
            MergedDifferenceSet mergedSet = GetMergedDiffSet(link, entry.RepSpec, branchName);
            mergedSet.MergeMoved.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        public void AddMergeDeleted(
            LinkRealizationInfo link,
            DiffViewEntry entry,
            string branchName)
        {
            MergedDifferenceSet mergedSet = GetMergedDiffSet(link, entry.RepSpec, branchName);
            mergedSet.MergeDeleted.Add(entry);
            mRawListOfChanges.Add(entry);
        }

        /// <summary>
        /// Returns null when nothing was added; otherwise returns the repository of the first entry
        /// added through any Add method, whichever list it went to.
        /// </summary>
        public RepositorySpec GetFirstRepositorySpec()
        {
            if (mRawListOfChanges.Count == 0)
                return null;

            DiffViewEntry entry = mRawListOfChanges[0];
            return entry.RepSpec;
        }

        /// <summary>
        /// A shallow copy: new lists hold the same entry objects, and the copied dictionary holds
        /// the same MergedDifferenceSet instances. Merge adds on the copy therefore also change the
        /// original's groups, while adds to the top-level lists stay separate.
        /// </summary>
        public DiffViewDifferencesSet CreateCopy()
        {
            return
                new DiffViewDifferencesSet(null, null)
                {
                    Merged = new List<DiffViewEntry>(Merged),
                    Changed = new List<DiffViewEntry>(Changed),
                    Added = new List<DiffViewEntry>(Added),
                    Moved = new List<DiffViewEntry>(Moved),
                    Deleted = new List<DiffViewEntry>(Deleted),
                    FsProtectionChanged = new List<DiffViewEntry>(FsProtectionChanged),
                    RefactorGroups = new List<RefactorDifferencesSet>(RefactorGroups),
                    mAdapter = mAdapter,
                    mMergedDiffs = new Dictionary<string, MergedDifferenceSet>(mMergedDiffs),
                    mRawListOfChanges = new List<DiffViewEntry>(mRawListOfChanges)
                };
        }

        /// <summary>
        /// Enumerates the flat list in insertion order, yielding items as object since only the
        /// non-generic interface is implemented.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mRawListOfChanges.GetEnumerator();
        }

        /// <summary>
        /// The key joins the link id and the repository spec text with "@"; for example, link id 5
        /// and spec text R give "5@R". Link and repSpec must be non-null. A missing key creates,
        /// stores and returns a new group.
        /// </summary>
        MergedDifferenceSet GetMergedDiffSet(
            LinkRealizationInfo link,
            RepositorySpec repSpec,
            string branchName)
        {
            string mergedKey = link.Id + "@" + repSpec.ToString();

            if (mMergedDiffs.ContainsKey(mergedKey))
            {
                return mMergedDiffs[mergedKey];
            }

            MergedDifferenceSet mergedSet = new MergedDifferenceSet();
            mergedSet.Link = link;
            mergedSet.RepSpec = repSpec;
            mergedSet.BranchName = branchName;
            mMergedDiffs[mergedKey] = mergedSet;
            return mergedSet;
        }

        /// <summary>
        /// True only when protection differs and both sides have revisions with the same Id. For
        /// example, left and right Id 42 with different protection gives true, while Ids 42 and 43
        /// give false even when protection differs.
        /// </summary>
        bool OnlyFsProtectionChanged(DiffViewEntry entry)
        {
            if (entry.Left.FsProtection == entry.Right.FsProtection)
                return false;

            if (entry.Left.Revision == null || entry.Right.Revision == null)
                return false;

            return entry.Left.Revision.Id == entry.Right.Revision.Id;
        }
        /// <summary>
        /// Initialized at declaration rather than in the constructor; CreateCopy replaces it with a
        /// copy of the source dictionary.
        /// </summary>
        Dictionary<string, MergedDifferenceSet> mMergedDiffs = new Dictionary<string, MergedDifferenceSet>();
        DiffViewEntryClientDiffAdapter mAdapter;

        /// <summary>
        /// Flat list of every added entry, in order of addition, across all kinds and merge groups.
        /// </summary>
        List<DiffViewEntry> mRawListOfChanges;
    }
}
