/*
 * Tests serialization and small helpers of the client and server core, one behaviour per test.
 * Most tests build input in memory, pass it through one library call and compare what comes back
 * with what went in. The message tests share RoundTrip, which writes a message into a memory
 * stream, rewinds it and reads it into a fresh instance. Tests that touch disk use uniquely named
 * temp files. The pending-comments test points static storage at its own file, and that setting
 * stays after the test ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using Codice.Client.ChangeTrackerService.Serialization;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.WorkspaceServer;
using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server;
using PlasticPipe.PlasticProtocol.Server.Stubs;
using PlasticGui;
using PlasticGui.PreferencesWindow;
using PlasticGui.WorkspaceWindow.CodeReview.Comments;
using PlasticGui.WorkspaceWindow.Home;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Serializes sent and deserializes the bytes into received, then returns received so the
    /// caller gets the concrete type back. The two instances share nothing but the bytes, so any
    /// field that Serialize and Deserialize disagree on shows up as a failed assertion.
    /// </summary>
    static T RoundTrip<T>(INetworkMessage sent, T received) where T : INetworkMessage
    {
        using (MemoryStream stream = new MemoryStream())
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
            sent.Serialize(writer);
            // Flushing makes sure nothing the writer still holds is missing when the stream is
            // read back.
            writer.Flush();

            // The write left the position at the end, where a reader would find no data.
            stream.Position = 0;
            received.Deserialize(new PlasticBinaryReader(stream));
        }

        return received;
    }

    [Fact]
    public void CallContextMessageReadsBackWhatItWrote()
    {
        Guid transaction = Guid.NewGuid();
        ICmCallContextMessage sent = new CmCallContextMessage();
        // The organization is sent padded with spaces but is expected back as "acme", so trimming
        // must happen between Initialize and the read.
        sent.Initialize(transaction, "host", " acme ",
            CmCallContext.SecurityContext.ctxImport,
            new Credentials(new SEID("ana", false), SEIDWorkingMode.LDAPWorkingMode),
            "9.0", 42, "importer");

        ICmCallContextMessage read = RoundTrip(sent, new CmCallContextMessage());

        Assert.Equal(transaction, read.CurrentTransaction);
        Assert.Equal("acme", read.Organization);
        Assert.Equal(CmCallContext.SecurityContext.ctxImport, read.SecurityCtx);
        Assert.Equal("ana", read.UserCredentials.User.Data);
        // The version goes in as the int 42 and is compared as a short, the type of FullVersion.
        Assert.Equal((short)42, read.FullVersion);
        Assert.Equal("importer", read.ImportAuthor);
    }

    [Fact]
    public void ChangeTrackerServiceReplyReadsBackAnExceptionAndRefusesAnyOtherType()
    {
        // The inner exception and the Data entry check that the reply carries the whole exception
        // and not just its type and message.
        Exception sent = new IOException("disk full", new InvalidOperationException("journal"));
        sent.Data["drive"] = "C:";

        Exception read = ExceptionReader.Read(ServiceReply(sent));

        Assert.IsType<IOException>(read);
        Assert.Equal("journal", read.InnerException.Message);
        Assert.Equal("C:", read.Data["drive"]);
        // The payload is well formed but is an ArrayList, not an exception, and Read must throw
        // SerializationException instead of returning it.
        Assert.Throws<SerializationException>(() => ExceptionReader.Read(ServiceReply(new ArrayList { "no exception" })));
    }

    /// <summary>
    /// Builds the reply framing that ExceptionReader.Read takes in this test: a 4-byte int length
    /// followed by that many BinaryFormatter bytes. A payload of n bytes gives a reply of n + 4
    /// bytes.
    /// </summary>
    static BinaryReader ServiceReply(object payload)
    {
        MemoryStream bytes = new MemoryStream();
        new BinaryFormatter().Serialize(bytes, payload);

        MemoryStream reply = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(reply);
        writer.Write((int)bytes.Length);
        writer.Write(bytes.ToArray());
        // Rewinds so the reader starts at the length prefix.
        reply.Position = 0;
        return new BinaryReader(reply);
    }

    [Fact]
    public void ChangesetKeepsItsFieldsThroughTheObjectManager()
    {
        ChangesetInfo cset = new ChangesetInfo
        {
            Id = 12, ChangesetId = 3, BranchId = 5, ParentId = 2, RootRevId = 40,
            Comment = "fix", GUID = Guid.NewGuid(), RepId = new RepId(7),
            UtcTimeStamp = new DateTime(2020, 1, 2), Owner = new SEID("ana", false)
        };

        ChangesetInfo read;
        using (MemoryStream stream = new MemoryStream())
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
            // The writing manager gets a Hashtable and the reading manager gets null, so the two
            // are set up differently by design.
            SerializedObjectManager writing = new SerializedObjectManager(new Hashtable(), true, true);
            writing.SerializeChangesetInfo(cset, writer);
            // A null changeset is written after the real one, and the second read must give back
            // null, so null must be encodable without disturbing the record before it.
            writing.SerializeChangesetInfo(null, writer);
            writer.Flush();

            stream.Position = 0;
            PlasticBinaryReader reader = new PlasticBinaryReader(stream);
            // A separate manager reads the data, so every compared value has to come from the
            // stream and not from the writer's state.
            SerializedObjectManager reading = new SerializedObjectManager(null, true, true);
            read = (ChangesetInfo)reading.DeserializeChangesetInfo(reader);
            Assert.Null(reading.DeserializeChangesetInfo(reader));
        }

        Assert.Equal(cset.Id, read.Id);
        Assert.Equal(cset.ChangesetId, read.ChangesetId);
        Assert.Equal(cset.BranchId, read.BranchId);
        Assert.Equal(cset.ParentId, read.ParentId);
        Assert.Equal(cset.RootRevId, read.RootRevId);
        Assert.Equal(cset.Comment, read.Comment);
        Assert.Equal(cset.GUID, read.GUID);
        Assert.Equal(cset.RepId, read.RepId);
        Assert.Equal(cset.UtcTimeStamp, read.UtcTimeStamp);
    }

    [Fact]
    public void ObjectInfoComesBackAsTheKindItWasSentAs()
    {
        // ObjInfo gets a BranchInfo, and the assertions expect a BranchInfo back, so the message
        // must carry the concrete kind as well as the fields.
        SetOwnerMessage sent = new SetOwnerMessage
        {
            ObjInfo = new BranchInfo("/main/task") { Id = 9, ParentBranch = 1, RepId = new RepId(2) },
            Owner = new SEID("ana", false)
        };

        SetOwnerMessage read = RoundTrip(sent, new SetOwnerMessage());

        BranchInfo branch = Assert.IsType<BranchInfo>(read.ObjInfo);
        // The initializer sets Id and ParentBranch, but the test reads BranchId and
        // ParentBranchId, so each pair must report the same value.
        Assert.Equal(9, branch.BranchId);
        Assert.Equal("/main/task", branch.BranchName);
        Assert.Equal(1, branch.ParentBranchId);
    }

    [Fact]
    public void HistoryRecordsAreTheSameWhenTheirIdsAre()
    {
        // Equality follows Id alone: the same Id with different names is equal, and the same name
        // with different Ids is not.
        Assert.Equal(new HistoryBranch { Id = 8, Name = "main" }, new HistoryBranch { Id = 8, Name = "old" });
        Assert.NotEqual(new HistoryBranch { Id = 8, Name = "main" }, new HistoryBranch { Id = 9, Name = "main" });
    }

    [Fact]
    public void ReplacingFourLinesWithOneRemovesTheOtherThree()
    {
        TextFile file = new TextFile(System.Text.Encoding.UTF8);
        foreach (string line in new[] { "a\n", "b\n", "c\n", "d\n", "e\n", "f\n" })
            file.AddLine(line);

        // Starting at index 1, the four lines b, c, d and e give way to the single line X, which
        // leaves a, X, f.
        file.ReplaceRange(1, 4, new System.Collections.Specialized.StringCollection { "X\n" });

        // Each line keeps its own "\n", so the content of all NumElements lines is their plain
        // concatenation.
        Assert.Equal("a\nX\nf\n", file.GetContent(0, file.NumElements));
    }

    [Fact]
    public void LocalizationFallsBackToTheKeyNameWithoutTextFile()
    {
        // The expected text is the key's own name, which is what GetString returns when it has no
        // text for that key.
        Assert.Equal("CannotUndoAdded",
            WorkspaceServerLocalization.GetString(WorkspaceServerLocalization.Name.CannotUndoAdded));
    }

    [Fact]
    public void ServerFindsTheStubOfEachMethodInItsRange()
    {
        StubList stubs = new StubList();
        // The handlers are registered as null because the test checks only which stub FindStub
        // selects.
        stubs.RegisterHandler("AttributeHandler", null);
        stubs.RegisterHandler("RepositoryHandler", null);
        ConnectionFromClient.IStubList list = stubs;

        // Per the test name, a stub serves a range of methods. CreateRepository and GetWorkingMode
        // both map to the repository stub, and CreateAttribute maps to a different stub.
        // CreateBranch, whose handler was never registered, gives null.
        Assert.IsType<RepositoryHandlerStub>(list.FindStub(PlasticMethods.CreateRepository));
        Assert.IsType<RepositoryHandlerStub>(list.FindStub(PlasticMethods.GetWorkingMode));
        Assert.IsNotType<RepositoryHandlerStub>(list.FindStub(PlasticMethods.CreateAttribute));
        Assert.Null(list.FindStub(PlasticMethods.CreateBranch));
    }

    [Fact]
    public void PackageIndexGivesEachKindTheOffsetOfItsOwnSlot()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pkg");
        using (FileStream stream = new FileStream(file, FileMode.Create))
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
            writer.WriteString(PackageConst.PLASTIC_PACKAGE_VERSION);
            ReplicationSourceInfoSerializer.SerializeReplicationInfo(writer, new ReplicationOperationInfo
            {
                RepId = new RepId(1), Source = new ReplicationSourceInfo { Server = "s", RepositoryName = "r" }
            });
            writer.WriteUInt32(0);
            // The counts start right after the offset table, which holds 16 slots of 8 bytes, one
            // Int64 for each ObjectIndex value written below. If the header ends at position p,
            // the Reviews count sits at p + 128 and the ReviewComments count at p + 132.
            long counts = stream.Position + 16 * sizeof(long);
            foreach (ObjectIndex slot in Enum.GetValues(typeof(ObjectIndex)))
                writer.WriteInt64(slot == ObjectIndex.Reviews ? counts
                    : slot == ObjectIndex.ReviewComments ? counts + sizeof(uint) : 0);
            writer.WriteUInt32(2);   // reviews
            writer.WriteUInt32(5);   // review comments
            writer.Flush();
        }

        BasePackageReader reader = new BasePackageReader(file);
        Assert.Equal(2u, reader.ReadCount(ObjectIndex.Reviews));
        Assert.Equal(5u, reader.ReadCount(ObjectIndex.ReviewComments));
        // The reader is disposed before the file is deleted so that it is done with the file
        // first.
        reader.Dispose();
        File.Delete(file);
    }

    [Fact]
    public void PendingCommentsOfOtherWorkspacesSurviveAFailedRead()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".conf");
        Guid kept = Guid.NewGuid();
        // The file holds one section for workspace kept, and "fix the build" is that workspace's
        // pending comment.
        File.WriteAllText(file, "[wk:" + kept + "]\nfix the build\n");
        // SetConfigFile sets static storage, so the path stays set for any later caller in the
        // process.
        PendingChangesCommentsStorage.SetConfigFile(file);

        // The file is held with FileShare.None during the load, so the load cannot read it. The
        // later save for a new workspace must still keep the section that the load could not read.
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            PendingChangesCommentsStorage.LoadFromConfigFile(file);

        PendingChangesCommentsStorage.SaveComment(Guid.NewGuid(), "draft");

        Assert.Contains("fix the build", File.ReadAllText(file));
    }

    [Fact]
    public void ArgumentValueKeepsItsEqualsSigns()
    {
        // Only the first "=" splits the option from its value, so "--wk=/wk/a=b" yields "/wk/a=b".
        Assert.Equal("/wk/a=b", new PlasticArguments(new[] { "--wk=/wk/a=b" }).WorkspacePath);
    }

    [Fact]
    public void ToolCommandOfOnlySpacesIsEmpty()
    {
        // A command of only spaces must give an empty Program, not null and not the spaces
        // themselves.
        Assert.Equal(string.Empty, ToolCommandParser.GetToolCommand("   ").Program);
    }

    [Fact]
    public void SearchStartedTwiceAtOnceRunsOnlyTheSecond()
    {
        Searcher searcher = new Searcher();
        searcher.SetSearchProvider(new EchoingSearch());

        // The second Start comes right after the first, and the provider adds nothing once it is
        // cancelled. The sleep lets the searches, which run after Start returns, finish before the
        // results are read.
        searcher.Start("first");
        searcher.Start("second");
        Thread.Sleep(300);

        Assert.Equal(new[] { "second" }, searcher.GetSearchResults().ConvertAll(r => r.Name));
    }

    /// <summary>
    /// Reports the pattern itself as the name of its single result, unless cancelled, so the
    /// results show which searches ran to the end.
    /// </summary>
    class EchoingSearch : ISearchProvider
    {
        public void StartSearch(string searchPattern, ISearchNotifier searchNotifier)
        {
            if (!searchNotifier.IsCancelled())
                searchNotifier.NotifySearchResult(new SearchResult(searchPattern, null, null));
        }
    }

    [Fact]
    public void RepliesToACommentShowOldestFirst()
    {
        // The replies are listed newest first, and Build is expected to put them under the root
        // oldest first: root, first, second.
        List<CodeReviewCommentInfo> comments = new List<CodeReviewCommentInfo>
        {
            new CodeReviewCommentInfo { Id = 1, Comment = "root" },
            new CodeReviewCommentInfo { Id = 3, ParentCommentId = 1, Comment = "second", UtcTimeStamp = new DateTime(2020, 1, 3) },
            new CodeReviewCommentInfo { Id = 2, ParentCommentId = 1, Comment = "first", UtcTimeStamp = new DateTime(2020, 1, 2) },
        };

        // Each built row wraps a CodeReviewCommentInfo in Comment, whose own Comment is the text.
        List<string> shown = CodeReviewCommentsIndentation.Build(comments).ConvertAll(c => c.Comment.Comment);

        Assert.Equal(new[] { "root", "first", "second" }, shown);
    }

    [Fact]
    public void DirectorySizeShowsTheFinalTotal()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // Five ASCII characters make a five-byte file. The callback may run more than once, and
        // shown keeps only the last call, which must carry the final total "5 bytes".
        File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");

        string shown = null;
        // NoProgress discards all progress output, and a fresh CancelToken lets the calculation
        // run to the end.
        DirectorySizeCalculator.Calculate(dir, s => shown = s, new NoProgress(), new Codice.Utils.CancelToken());

        Assert.Equal("5 bytes", shown);
    }

    /// <summary>
    /// Every IProgressControls member is empty, so nothing is shown.
    /// </summary>
    internal class NoProgress : IProgressControls
    {
        public void ShowProgress(string message) { }
        public void HideProgress() { }
        public void ShowNotification(string message) { }
        public void ShowError(string message) { }
        public void ShowWarning(string message) { }
        public void ShowSuccess(string message) { }
    }
}
