using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Xunit;

public class CommandsTests
{
    /// <summary>
    /// Overrides both download paths so they record the request instead of fetching anything; every
    /// collaborator passed to the base is null.
    /// </summary>
    class RecordingDownloader : Downloader
    {
        /// <summary>
        /// Work and Contexts are appended together under the same lock, so entry i of each matches
        /// even when several workers call at once.
        /// </summary>
        internal readonly List<string> Work = new List<string>();
        internal readonly List<CmCallContext> Contexts = new List<CmCallContext>();

        internal RecordingDownloader() : base(null, null, null, null, null, true)
        {
        }

        public override List<DownloadFileInfo> DownloadSmallFiles(
            DownloadFileInfo[] files, DownloadedFiles downloaded, bool bStopOnException)
        {
            // A batch is recorded as its output names joined by commas, for example "a,b".
            List<string> names = new List<string>();
            foreach (DownloadFileInfo file in files)
                names.Add(file.outputfile);

            lock (Work)
            {
                Work.Add(string.Join(",", names));
                Contexts.Add(CmCallContext.Current.Get());
            }
            return new List<DownloadFileInfo>();
        }

        public override bool DownloadSegment(DownloadSegmentInfo segment, bool bStopOnException)
        {
            lock (Work)
            {
                // A segment is recorded as file name, '#', and segment number, for example
                // "big#1".
                Work.Add(segment.File.outputfile + "#" + segment.Segment);
                Contexts.Add(CmCallContext.Current.Get());
            }
            return false;
        }
    }

    /// <summary>
    /// Named File, which is why the changelist test spells out System.IO for file-system calls. The
    /// revision id comes from the name's hash code.
    /// </summary>
    static DownloadFileInfo File(string name, long size)
    {
        RevisionInfo revInfo = new RevisionInfo();
        revInfo.Id = name.GetHashCode();
        revInfo.Size = size;
        return new DownloadFileInfo(null, revInfo, false, name, false);
    }

    [Fact]
    public void DownloadQueueBatchesSmallFilesAndSplitsBigOnesInQueuedOrder()
    {
        const long MB = 1024 * 1024;
        RecordingDownloader downloader = new RecordingDownloader();
        DownloadQueue queue = new DownloadQueue(null, downloader, null, 1);

        queue.DownloadFile(File("a", 1 * MB));
        queue.DownloadFile(File("b", 2 * MB));
        queue.DownloadFile(File("c", 2 * MB));   // would take the batch over 4 MB
        DownloadFileInfo big = File("big", 9 * MB);
        queue.DownloadFile(big);
        queue.DownloadFile(File("d", 0));

        // DownloadFile only queues work here: nothing reaches the downloader before Flush.
        Assert.Empty(downloader.Work);

        queue.Flush();

        // a (1 MB) plus b (2 MB) make 3 MB; adding c (2 MB) would reach 5 MB, so c starts a new
        // batch. big (9 MB) is split into three segments numbered from 0. d, queued after big, is
        // sent in its own batch, so queue order is kept.
        Assert.Equal(
            new[] { "a,b", "c", "big#0", "big#1", "big#2", "d" },
            downloader.Work.ToArray());
        // The segmented file still appears among the downloaded file infos.
        Assert.Contains(big, queue.GetDownloadedFileInfos());
    }

    [Fact]
    public void DownloadQueueWorkersRequestInTheCallersContext()
    {
        const long MB = 1024 * 1024;
        // The current context is ambient thread state, so it is saved here and put back in
        // finally, keeping later tests on this thread unaffected.
        CmCallContext previous = CmCallContext.Current.Get();
        CmCallContext context = CmCallContext.Create();
        CmCallContext.Current.Set(context);
        try
        {
            RecordingDownloader downloader = new RecordingDownloader();
            DownloadQueue queue = new DownloadQueue(null, downloader, null, 4);
            queue.DownloadFile(File("a", 1 * MB));
            queue.DownloadFile(File("big", 9 * MB));

            queue.Flush();

            // One batch for "a" plus three segments for "big" make four downloader calls.
            // Assert.Same requires each of them to see the very context object set above.
            Assert.Equal(4, downloader.Contexts.Count);
            Assert.All(downloader.Contexts, seen => Assert.Same(context, seen));
        }
        finally
        {
            CmCallContext.Current.Set(previous);
        }
    }

    [Fact]
    public void StatusFlagsOfACopiedNodeCountAsCopiedAndAdded()
    {
        // The expected classification: WkBranched includes the Copied flag, WkCopied counts as
        // added, Changed together with WkCopied is not modified, and LocallyDeleted together with
        // Private counts as deleted.
        Assert.True(ChangeTypesOperator.ContainsAny(ChangeTypes.WkBranched, ChangeTypes.Copied));
        Assert.True(ChangeTypesClassifier.IsInAddedCategory(ChangeTypes.WkCopied));
        Assert.False(ChangeTypesClassifier.IsInModifiedCategory(
            ChangeTypes.Changed | ChangeTypes.WkCopied));
        Assert.True(ChangeTypesClassifier.IsInDeletedCategory(
            ChangeTypes.LocallyDeleted | ChangeTypes.Private));
    }

    static ChangeInfo Change(string path, ChangeTypes types)
    {
        ChangeInfo change = new ChangeInfo();
        change.Path = path;
        change.ChangeTypes = types;
        return change;
    }

    [Fact]
    public void UndoingAnAddedDirectoryTakesTheControlledChangesInsideIt()
    {
        ChangeInfo dir = Change("/wk/src", ChangeTypes.Added);
        ChangeInfo child = Change("/wk/src/a.cs", ChangeTypes.Added);
        ChangeInfo privateChild = Change("/wk/src/b.cs", ChangeTypes.Private);
        ChangeInfo other = Change("/wk/other.txt", ChangeTypes.Changed);

        // Only the directory is undone; the candidates are an added child inside it, a private
        // child inside it, and a changed file outside it.
        List<ChangeDependencies<ChangeInfo>> result =
            new ChangesDependenciesFinder<ChangeInfo>(
                new UndoChangesDependenciesChecker(), new ChangeInfoConverter())
            .GetDependencies(
                new List<ChangeInfo> { dir },
                new List<ChangeInfo> { child, privateChild, other });

        // The private child and the outside file are left out, so only the added child is returned
        // as a dependency.
        Assert.Single(result);
        Assert.Same(dir, result[0].Change);
        Assert.Equal(new[] { child }, result[0].Dependencies.ToArray());
    }
    /// <summary>
    /// Returns one merge link for MergedItemId and none for any other item, the same way for all
    /// four change kinds; Find casts the item id to long.
    /// </summary>
    class MergedItems : IChangedItemsMergesFinder
    {
        internal long MergedItemId;

        IList<PendingMergeLink> Find(object itemId)
        {
            List<PendingMergeLink> result = new List<PendingMergeLink>();
            if ((long)itemId == MergedItemId)
                result.Add(new PendingMergeLink(1, 5, MergeType.Merge));
            return result;
        }

        IList<PendingMergeLink> IChangedItemsMergesFinder.GetMergesForModifiedItem(
            MountPointId mountId, object itemId) { return Find(itemId); }
        IList<PendingMergeLink> IChangedItemsMergesFinder.GetMergesForAddedItem(
            MountPointId mountId, object itemId) { return Find(itemId); }
        IList<PendingMergeLink> IChangedItemsMergesFinder.GetMergesForDeletedItem(
            MountPointId mountId, object itemId) { return Find(itemId); }
        IList<PendingMergeLink> IChangedItemsMergesFinder.GetMergesForMovedItem(
            MountPointId mountId, object itemId) { return Find(itemId); }
    }

    /// <summary>
    /// Builds a user-defined changelist that holds a single item id under the workspace-root mount;
    /// bPersistent is the flag the test's comments tie to surviving with no changes.
    /// </summary>
    static ChangeListStoreInfo StoredChangeList(string name, bool bPersistent, long itemId)
    {
        ChangeListStoreInfo result = new ChangeListStoreInfo();
        result.ChangeListInfo = new ChangeListInfo();
        result.ChangeListInfo.Name = name;
        result.ChangeListInfo.Description = string.Empty;
        result.ChangeListInfo.IsPersistent = bPersistent;
        result.ChangeListInfo.Type = ChangeListType.UserDefined;
        result.PerMountPointChanges = new List<MountPointRack>();
        MountPointRack rack = new MountPointRack(MountPointId.WORKSPACE_ROOT);
        rack.Ids.Add(itemId);
        result.PerMountPointChanges.Add(rack);
        return result;
    }

    /// <summary>
    /// Every controlled change sits on the workspace-root mount of the same repository, so the item
    /// id alone links it to a stored changelist.
    /// </summary>
    static ChangeInfo ControlledChange(string path, long itemId)
    {
        ChangeInfo change = Change(path, ChangeTypes.Changed);
        change.RevInfo = new RevisionInfo();
        change.RevInfo.ItemId = itemId;
        RepositorySpec repSpec = new RepositorySpec();
        repSpec.Name = "rep";
        repSpec.Server = "localhost:8087";
        change.Mount = new MountPointWithPath(MountPointId.WORKSPACE_ROOT, repSpec, "/");
        return change;
    }

    [Fact]
    public void ChangesGoToTheUserChangelistHoldingTheirItemThenToMergeThenToDefault()
    {
        string dir = System.IO.Path.Combine(
            System.IO.Path.GetTempPath(), "changelists-" + System.Guid.NewGuid());
        System.IO.Directory.CreateDirectory(dir);
        try
        {
            // The storage keeps its files under dir, which the finally block removes.
            ChangeListStorage storage = new ChangeListStorage(dir);
            storage.CreateChangeList(StoredChangeList("mine", false, 2));
            // Non-persistent, and its item is no longer changed: it goes.
            storage.CreateChangeList(StoredChangeList("done", false, 9));
            // Persistent: it stays even when empty.
            storage.CreateChangeList(StoredChangeList("kept", true, 8));

            ChangeInfo plain = ControlledChange("/wk/a.txt", 1);
            ChangeInfo moved = ControlledChange("/wk/b.txt", 2);
            ChangeInfo merged = ControlledChange("/wk/c.txt", 3);

            // MergedItemId = 3 gives only the "merged" change a merge link.
            List<ChangeList> result = new ChangeListBuilder(
                new MergedItems { MergedItemId = 3 }).BuildChangeLists(
                    new List<ChangeInfo> { plain, moved, merged }, storage);

            // Expected order: default, then merge, then "kept" before "mine", which differs from
            // their creation order. "done" is missing because no change holds item 9 and it is not
            // persistent.
            Assert.Equal(
                new[] { ChangeListConstants.DEFAULT_CHANGELIST_NAME,
                        ChangeListConstants.MERGE_CHANGELIST_NAME, "kept", "mine" },
                result.ConvertAll(c => c.ChangeListInfo.Name).ToArray());
            // Item 1 is in no stored changelist and has no merge, so it falls to default; item 3
            // goes to merge, and item 2 goes to "mine", which stored it.
            Assert.Equal(new[] { plain }, result[0].Changes.ToArray());
            Assert.Equal(new[] { merged }, result[1].Changes.ToArray());
            Assert.Empty(result[2].Changes);
            Assert.Equal(new[] { moved }, result[3].Changes.ToArray());
        }
        finally
        {
            System.IO.Directory.Delete(dir, true);
        }
    }
}
