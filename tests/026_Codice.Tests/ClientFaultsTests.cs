/*
 * Tests that call client library code directly, with no console command host, and check its
 * results on disk, in memory or as exceptions. Each test asks NewFolder for a fresh subfolder of
 * mFolder, and Dispose deletes mFolder recursively after the test. The static helpers build the
 * mount points, added-item diffs and serialized requests that several tests share. The nested
 * classes are fakes handed to the code under test: a proxy that gives one fixed answer, a stream
 * that returns data in small reads, and a downloader and trigger runner that let the update test
 * cancel and observe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.Connection;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.Utils.Buffers;
using Mono.Unix;
using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server;
using PlasticPipe.PlasticProtocol.Server.Stubs;
using Xunit;

/// <summary>
/// Tests in one xUnit collection share a single fixture instance and do not run in parallel with
/// each other.
/// </summary>
[Collection("stand-in server")]
public class ClientFaultsTests : IDisposable
{
    /// <summary>
    /// xUnit injects the collection's shared fixture here, but it builds a new instance of this
    /// class, and so a new mFolder, for each test.
    /// </summary>
    public ClientFaultsTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    public void Dispose()
    {
        // xUnit calls Dispose after each test, so every folder that NewFolder made for the test
        // goes with this recursive delete.
        Directory.Delete(mFolder, true);
    }

    [Fact]
    public void ItemToAddIsASymlinkOnlyWhenItIsALink()
    {
        string file = Path.Combine(NewFolder(), "readme.txt");
        File.WriteAllText(file, "read me");
        // The link is named after the file with a ".link" suffix, so the two paths differ only in
        // that suffix.
        new UnixSymbolicLinkInfo(file + ".link").CreateSymbolicLinkTo(file);

        // Both constructor arguments are null, so IsSymlink is exercised without anything they
        // would supply.
        CheckItemAttributesOnDisk checker = new CheckItemAttributesOnDisk(null, null);

        // A regular file must not count as a symlink; only the link made above does.
        Assert.False(checker.IsSymlink(file));
        Assert.True(checker.IsSymlink(file + ".link"));
    }

    [Fact]
    public void DirectoriesUnderTheMetadataFolderLeaveTheFolderItselfOut()
    {
        // The metadata folder holds exactly one child folder, so a correct listing has one entry.
        string metadata = Directory.CreateDirectory(Path.Combine(NewFolder(), ".plastic")).FullName;
        string sub = Directory.CreateDirectory(Path.Combine(metadata, "sub")).FullName;

        // Internal: the workspace watcher's listing, walked with fts.
        object found = typeof(LinuxFsNodeReader)
            .GetMethod("FindDirectoriesUnderPath", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { metadata });

        // Only sub is expected, so the folder passed in must not appear in its own listing; the
        // result is cast because Invoke returns object.
        Assert.Equal(new[] { sub }, (List<string>)found);
    }

    [Fact]
    public void PathCaseIsCorrectedOnlyForNamesThatDifferInCase()
    {
        string wk = NewFolder();
        File.WriteAllText(Path.Combine(wk, "readme.txt"), "read me");

        BaseServices.CorrectPathCase(wk, string.Empty, Path.GetFileName(wk));   // the root's name in the tree
        // The file was written as readme.txt, and this call passes the casing Readme.txt; the
        // assertion expects the file on disk to be renamed to it.
        BaseServices.CorrectPathCase(Path.Combine(wk, "Readme.txt"), "Readme.txt", "readme.txt");

        // The folder must still hold exactly one file, and its name must be in the new case.
        Assert.Equal(new[] { "Readme.txt" }, Directory.GetFiles(wk).Select(Path.GetFileName));
    }

    [Fact]
    public void BranchHistoryIsAnsweredByTheBranchStubAndForwardedMethodsByTheForwardStub()
    {
        StubList stubs = new StubList();
        // Every method of this proxy returns the same one-link array, so any history the branch
        // stub builds can only contain DstCsetId 4.
        stubs.RegisterHandler("BranchHandler", Answering.Get<IBranchHandler>(
            new[] { new MergeLink { SrcCsetId = 3, DstCsetId = 4 } }));
        // The forward handler is registered with null, so the loop below checks which stub type
        // FindStub picks, not what the stub does.
        stubs.RegisterHandler("ForwardHandler", null);
        // FindStub is reached through the ConnectionFromClient.IStubList interface.
        ConnectionFromClient.IStubList list = stubs;

        // The request is serialized into a rewound stream by Request, and the read-finished
        // callback is a proxy that answers every call with null.
        MergeLinkListResponseMessage history = (MergeLinkListResponseMessage)list
            .FindStub(PlasticMethods.GetBranchHistory)
            .ProcessMessage(PlasticMethods.GetBranchHistory,
                Request(new GetBranchHistoryMessage { RepId = new RepId(1), BranchId = 2 }),
                Answering.Get<IStubReadFinished>(null));

        // The single link with DstCsetId 4 shows that the answer came from the branch handler.
        Assert.Equal(4, history.MergeLinks.Single().DstCsetId);
        // Every PlasticMethods member whose name starts with "Fwd" must resolve to a stub of type
        // ForwardHandlerStub.
        foreach (PlasticMethods method in Enum.GetValues(typeof(PlasticMethods)))
        {
            if (method.ToString().StartsWith("Fwd"))
                Assert.Equal("ForwardHandlerStub", list.FindStub(method).GetType().Name);
        }
    }

    [Fact]
    public void MovesOfAPrivateItemNeedOnlyItWhileThoseOfADeletedItemNeedEveryPrivate()
    {
        string wk = NewFolder();
        Directory.CreateDirectory(Path.Combine(wk, "New"));
        File.WriteAllText(Path.Combine(wk, "New", "a.cs"), "class A { }");

        // One NeedPrivates is built for a private file that exists, and the other for a path that
        // does not exist, as a deleted item's would.
        ChangeMatchesSearcher.NeedPrivates forPrivate = new ChangeMatchesSearcher.NeedPrivates(Path.Combine(wk, "New", "a.cs"));
        ChangeMatchesSearcher.NeedPrivates forDeleted = new ChangeMatchesSearcher.NeedPrivates(Path.Combine(wk, "gone.cs"));

        // For the private file, its parent folder and the file itself are needed, but an unrelated
        // path is not.
        Assert.True(forPrivate.IsNeeded(Path.Combine(wk, "New")));
        Assert.True(forPrivate.IsNeeded(Path.Combine(wk, "New", "a.cs")));
        Assert.False(forPrivate.IsNeeded(Path.Combine(wk, "other.cs")));
        // For the deleted item, even other.cs, which never existed, is needed.
        Assert.True(forDeleted.IsNeeded(Path.Combine(wk, "other.cs")));
    }

    [Fact]
    public void DataPacketIsReadWholeFromAStreamThatHandsItOverInParts()
    {
        // The byte values cycle through 0 to 255 along the 100000 bytes.
        byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
        MemoryStream sent = new MemoryStream();
        PlasticBinaryWriter writer = new PlasticBinaryWriter(sent);
        new DataPacketMessage { DataPacket = DataPacket.FromBuffer(data) }.Serialize(writer);
        // The writer is flushed so that every byte is in the memory stream before ToArray copies
        // it.
        writer.Flush();

        DataPacketMessage read = new DataPacketMessage();
        // InParts returns at most 1000 bytes from each Read, so the 100000-byte payload arrives
        // over at least 100 reads and must be gathered by the reader.
        read.Deserialize(new PlasticBinaryReader(new InParts(sent.ToArray())));

        // Take limits the comparison to the packet's length.
        Assert.Equal(data, read.DataPacket.GetBuffer().Take(data.Length));
    }

    [Fact]
    public void TokenSavedWithoutSeidDataIsReadBack()
    {
        string file = Path.Combine(NewFolder(), "tokens.conf");
        // The entry's last value, its SeidData, is empty, which is the case under test.
        AuthTokenCache.Store.ToFile(file, new List<AuthTokenCache.AuthTokenEntry>
        {
            new AuthTokenCache.AuthTokenEntry("acme@cloud", "alice", "TOKENabc", string.Empty)
        });

        // Assert.Single also fails if reading back yields more or fewer entries than were stored.
        AuthTokenCache.AuthTokenEntry read = Assert.Single(AuthTokenCache.Store.FromFile(file));
        Assert.Equal("TOKENabc", read.Token);
        Assert.Equal(string.Empty, read.SeidData);
    }

    [Fact]
    public void PartialUpdateKeepsNoAdditionOfAnUnselectedMountButThoseOfANewXlinkItKeeps()
    {
        // lib and newLib are two xlink mounts under the workspace root, each with a fresh Guid.
        MountPointId lib = MountPointId.BuildForXlink(Guid.NewGuid(), MountPointId.WORKSPACE_ROOT);
        MountPointId newLib = MountPointId.BuildForXlink(Guid.NewGuid(), MountPointId.WORKSPACE_ROOT);
        OutOfDateItems outOfDate = new OutOfDateItems();
        // The root mount gets one addition: the xlink that brings in newLib at /src/NewLib.
        outOfDate.AddAdded(Mount(MountPointId.WORKSPACE_ROOT, "/"), new DiffXlinkChanged(
            new Xlink { GUID = newLib.Id }, 0, "/src/NewLib", 1, Difference.DiffNodeStatus.Added));
        // lib is never selected below, so its /b.txt addition is the one that must be dropped.
        outOfDate.AddAdded(Mount(lib, "/Lib"), Added(7, "/b.txt"));
        outOfDate.AddAddedMount(Mount(newLib, "/src/NewLib"));
        outOfDate.AddAdded(Mount(newLib, "/src/NewLib"), Added(8, "/c.txt"));

        // The selection cache holds an entry for the root mount only, keyed 1L; neither lib nor
        // newLib has an entry.
        PartialUpdateFilter.FilterSelectedOutOfDateItems(null, outOfDate,
            SelectedItemsCache.Builder.BuildForTesting(new Dictionary<MountPointId, Dictionary<object, object>>
            {
                { MountPointId.WORKSPACE_ROOT, new Dictionary<object, object> { { 1L, null } } }
            }),
            new List<ErrorMessage>());

        // The additions kept are, in mount order, the root's xlink and the /c.txt of the newly
        // linked mount; /b.txt is gone.
        Assert.Equal(new[] { "/src/NewLib", "/c.txt" },
            outOfDate.GetOutOfDateItemsByMountList().SelectMany(m => m.Added).Select(a => a.Path));
    }

    [Fact]
    public void ShelveFilteredToAPathInsideAnXlinkAppliesNoChangeOfTheOuterMount()
    {
        // The xlink is writable and points at the same repository spec as the root mount.
        Xlink lib = new Xlink { GUID = Guid.NewGuid(), Writable = true, RepSpec = Mount(MountPointId.WORKSPACE_ROOT, "/").RepSpec };
        DiffXlinkChanged library = new DiffXlinkChanged(lib, 0, "/Library", 1, Difference.DiffNodeStatus.Changed);
        // The conflict is marked resolved and gets its own merge result, which holds the xlink's
        // inner addition.
        ClientWritableXlinkConflict xlink = new ClientWritableXlinkConflict(library, library);
        xlink.MarkAsResolved();
        xlink.XlinkMergeResult = new MergeResult { ResultConflicts = new MergeTreeResult() };
        // The inner addition's path is relative to the xlink's root, while the filter path below
        // is given from the workspace root.
        xlink.XlinkMergeResult.ResultConflicts.AddsToApply.Add(Added(8, "/Lib.cs"));
        MergeTreeResult merges = new MergeTreeResult();
        merges.AddsToApply.Add(Added(7, "/Boss.cs"));
        merges.WritableXlinkConflicts.Add(xlink);

        // The only path kept is /Library/Lib.cs, which lies inside the xlink mounted at /Library.
        FilterShelveToApply.Filter(Mount(MountPointId.WORKSPACE_ROOT, "/"), merges, new List<string> { "/Library/Lib.cs" });

        // /Boss.cs of the outer mount is not in the filter, so no outer addition is left to apply.
        Assert.Empty(merges.AddsToApply);
        Assert.Equal("/Lib.cs", xlink.XlinkMergeResult.ResultConflicts.AddsToApply.Single().Path);
    }

    [Fact]
    public void BufferPoolGrowsToAMaximumOfAGigabyte()
    {
        // The pool starts from the values 1024 and 1024 * 1024 with empty dictionaries.
        FlexibleBufferPool pool = FlexibleBufferPool.BuildPool(
            1024, 1024 * 1024, new Dictionary<int, int>(), new Dictionary<int, int>());

        // The call runs on a task so that if it never returns, the test fails after the 10-second
        // wait rather than hanging the run.
        Task<bool> grow = Task.Run(() => pool.TryIncrementMaxBufferSize(1 << 30));

        Assert.True(grow.Wait(10000) && grow.Result);
        // The maximum must end at exactly 1 << 30, which is 1073741824 bytes.
        Assert.Equal(1 << 30, pool.MaxBufferSize);
    }

    [Fact]
    public void UpdateCancelledWhileAMountDownloadsReturnsItNotAndRunsNoAfterUpdateTriggers()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-cancelled-update");
        UpdateProgress progress = new UpdateProgress();
        AfterUpdateTriggers triggers = new AfterUpdateTriggers();
        // The root mount has no out-of-date items; the test only needs a mount for the update to
        // walk.
        OutOfDateItemsByMount root = new OutOfDateItemsByMount
        {
            Mount = Mount(MountPointId.WORKSPACE_ROOT, "/")
        };

        // The downloader cancels progress when asked for pending downloads, so the cancellation
        // lands in the middle of the update.
        List<OutOfDateItemsByMount> processed = new OutOfDateUpdate(
            wkInfo, new CancelledWhileDownloading(progress), triggers, progress, new MergeSolvedFileConflicts(), null)
            .RunSkippingFileConflicts(new List<OutOfDateItemsByMount> { root }, null);

        // The mount whose update was cancelled is not returned as processed, and no after-update
        // trigger ran.
        Assert.Empty(processed);
        Assert.False(triggers.Ran);
    }

    static MountPointWithPath Mount(MountPointId id, string path)
    {
        // Every mount in these tests uses the same repository spec, so only the mount id and path
        // differ.
        return new MountPointWithPath(id, new RepositorySpec { Name = "game", Server = "localhost:8087" }, path);
    }

    static DiffChanged Added(long itemId, string path)
    {
        // Only the item id and path come from the caller; the other arguments are fixed.
        return new DiffChanged(
            new RevisionInfo { ItemId = itemId }, 0, path, 1, Difference.DiffNodeStatus.Added);
    }

    [Fact]
    public void WorkspaceLockedByAnotherWhoseOperationIsNotWrittenYetIsRefused()
    {
        WorkspaceInfo wkInfo = new WorkspaceInfo("locked", NewFolder());
        // This gives the path of the workspace's lock-operation file, which the test writes below.
        string operationFile = WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.lck.operation");
        WorkspaceOperationLock other = new WorkspaceOperationLock(wkInfo);
        // Another lock holder takes the workspace first, for a checkin.
        other.Lock(LockingOperationType.Checkin);
        // As just after the other locks, before it writes the name of its operation.
        File.WriteAllText(operationFile, "");

        // Record.Exception captures the throw so that Unlock still runs; the as cast gives null
        // for any other exception type, and the assertion then fails.
        CmException error = Record.Exception(() => WorkspaceLock.LockWorkspace(
            wkInfo, WorkspaceLockTypes.SingleOperation, LockingOperationType.Update)) as CmException;
        other.Unlock();

        // A second operation must be refused with WORKSPACE_LOCKED even though the holder's
        // operation file is empty.
        Assert.Equal("WORKSPACE_LOCKED", error?.KeyMessage);
    }

    string NewFolder()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each call makes a folder name of
        // its own.
        return Directory.CreateDirectory(Path.Combine(mFolder, Guid.NewGuid().ToString("N"))).FullName;
    }

    static PlasticBinaryReader Request(INetworkMessage request)
    {
        MemoryStream stream = new MemoryStream();
        PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
        request.Serialize(writer);
        writer.Flush();
        // Serialize leaves the stream at its end, so it is rewound; otherwise the reader would
        // find nothing to read.
        stream.Position = 0;
        return new PlasticBinaryReader(stream);
    }

    // The user cancels the update while its downloads run.
    class CancelledWhileDownloading : IUpdateDownloader
    {
        internal CancelledWhileDownloading(UpdateProgress progress)
        {
            mProgress = progress;
        }

        /// <summary>
        /// No file is written, because the test only needs the download phase to start.
        /// </summary>
        public void DownloadFile(RepositorySpec repSpec, RevisionInfo revInfo, string path, int fsProtection, bool bExist)
        {
        }

        public void DownloadPending()
        {
            mProgress.Cancel();
        }

        readonly UpdateProgress mProgress;
    }

    class AfterUpdateTriggers : IPartialUpdateTriggerRunner
    {
        /// <summary>
        /// Only RunAfterUpdateTriggers sets this, so it stays false unless the update reaches its
        /// after-update triggers.
        /// </summary>
        internal bool Ran;

        public void RunBeforeUpdateTriggers(string path)
        {
        }

        public void RunAfterUpdateTriggers(string path, TriggerManager.IUpdatedItems updatedItems)
        {
            Ran = true;
        }
    }

    // A stream that hands its data over a thousand bytes at a time, as a network stream may.
    class InParts : MemoryStream
    {
        internal InParts(byte[] data) : base(data)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Reads are capped at 1000 bytes; for example, a request for 4096 bytes returns at
            // most 1000.
            return base.Read(buffer, offset, Math.Min(count, 1000));
        }
    }

    // Answers every call of an interface with the same value.
    class Answering : RealProxy
    {
        /// <summary>
        /// The transparent proxy implements T, and each call on it is routed to Invoke below.
        /// </summary>
        internal static T Get<T>(object answer)
        {
            return (T)new Answering(typeof(T), answer).GetTransparentProxy();
        }

        Answering(Type type, object answer) : base(type)
        {
            mAnswer = answer;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            // The fixed answer is returned with no out arguments and with the caller's call
            // context.
            return new ReturnMessage(mAnswer, null, 0, call.LogicalCallContext, call);
        }

        readonly object mAnswer;
    }

    readonly StandInFixture mFixture;
    /// <summary>
    /// The field initializer runs for each instance, and so for each test, and gives every test its
    /// own temporary folder with a fresh Guid.
    /// </summary>
    readonly string mFolder = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "026_Codice.Tests." + Guid.NewGuid().ToString("N"))).FullName;
}
