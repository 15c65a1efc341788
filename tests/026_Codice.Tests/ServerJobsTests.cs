/*
 * These tests run the plug-in's version-control jobs through the API against the fixture's server,
 * mostly on a workspace and repository of their own. Covered jobs include finding workspaces,
 * adding, checking out and undoing, history, switching branches, updating, refused check-ins,
 * labels, triggers, credentials, single sign-on and partial workspaces. Judging by the assertions,
 * each repository from NewWorkspace starts at changeset 1, commented "two scripts", holding
 * Player.cs and Enemy.cs on /main. Tests that rewrite the client config restore it in finally,
 * reset the connection and re-register handlers so later tests sign in as before. A few tests need
 * no workspace and check the socket server's stop, the one-minute call count in MonitorStats and
 * the parsing of server strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.OAuth;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;
using Codice.Utils.Buffers;
using PlasticPipe;
using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server;
using PlasticPipe.Server;
using PlasticGui;
using PlasticGui.Configuration;
using PlasticGui.Configuration.OAuth;
using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticGui.WorkspaceWindow.PendingChanges;
using Xunit;

// The plug-in's version-control jobs against the stand-in server, each on a repository of its own.
[Collection("stand-in server")]
public class ServerJobsTests
{
    /// <summary>
    /// The fixture instance is shared across the collection, so each test uses its own repository
    /// and workspace names.
    /// </summary>
    public ServerJobsTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void WorkspaceIsCreatedOnTheMainBranchAndFoundFromItsFolders()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("find");

        // A path inside a subfolder resolves to the same workspace root.
        Assert.Equal(wkInfo.ClientPath, Plastic.API.GetWorkspaceFromPath(Path.Combine(wkInfo.ClientPath, "Assets")).ClientPath);
        WorkspaceGuiEntry entry = Plastic.API.GetAllWorkspaces().Single(wk => wk.Info.Name == "find");
        // The repository spec takes the form "repository@server".
        Assert.Equal($"find@{mFixture.Server}", entry.RepSpec);
        Assert.Equal(1, Plastic.API.GetLoadedChangeset(wkInfo));
    }

    [Fact]
    public void FilesAddedByTheirPathsAreCheckedInAsFiles()
    {
        // The repository is created directly rather than through NewWorkspace, so it starts empty
        // and the Assets folder has to be made by hand.
        Plastic.API.CreateRepository(mFixture.Server, "add");
        WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(Path.Combine(mFixture.Work, "add"), "add", $"add@{mFixture.Server}");
        Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "Assets"));
        string[] paths = { StandInFixture.PathOf(wkInfo, "Player.cs"), StandInFixture.PathOf(wkInfo, "readme.txt") };
        foreach (string path in paths)
            File.WriteAllText(path, Path.GetFileName(path));

        IList checkouts;
        // AddPrivateParents also adds the private Assets folder, without which the two files would
        // have no controlled parent.
        Plastic.API.Add(paths, new AddOptions { AddPrivateParents = true, CheckoutParent = true }, out checkouts);
        long changeset = StandInFixture.CheckIn(wkInfo, "by path").LastCreatedChangesetId;

        Assert.Equal("by path", Plastic.API.GetChangesetInfoFromId(wkInfo, changeset).Comment);
        foreach (string path in paths)
        {
            RevisionInfo revision = Plastic.API.GetWorkspaceTreeNode(path).RevInfo;
            // The .cs file and the .txt file are both expected to be stored as text files.
            Assert.Equal(EnumRevisionType.enTextFile, revision.Type);
            Assert.Equal(changeset, revision.Changeset);
        }
    }

    [Fact]
    public void CheckedOutEditIsPendingWithItsDiffAndUndoPutsItBack()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("undo");
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");

        Plastic.API.Checkout(new[] { player });
        File.WriteAllText(player, "class Player { int health; }\n");
        // The status is read before the undo, and its change entry is checked afterwards.
        ChangeInfo change = StandInFixture.Status(wkInfo).Single();
        DiffInfo diff = Plastic.API.GetDiffInfo(wkInfo, change);
        Plastic.API.UndoCheckout(wkInfo, new[] { player }, null);

        Assert.Equal(ChangeTypes.Changed | ChangeTypes.CheckedOut, change.ChangeTypes);
        // The left side of the diff is a file holding the checked-in content.
        Assert.Equal("class Player { }\n", File.ReadAllText(diff.Left.file));
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
        Assert.Empty(StandInFixture.Status(wkInfo));
    }

    [Fact]
    public void EditCheckedInAddsToTheFileHistory()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("history");
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");

        File.WriteAllText(player, "class Player { int lives; }\n");
        StandInFixture.CheckIn(wkInfo, "lives");

        RevisionInfo revision = Plastic.API.GetWorkspaceTreeNode(player).RevInfo;
        ItemHistory history = Plastic.API.GetRevisionHistory(
            Plastic.API.GetRepositoryInfo(Plastic.API.GetRepositorySpec(wkInfo)), revision.ItemId);
        // The history lists the item's revisions oldest first: changeset 1 with "two scripts",
        // then changeset 2 with "lives".
        Assert.Equal(new[] { "two scripts", "lives" }, history.Revisions.Select(rev => rev.Comment));
        Assert.Equal(new long[] { 1, 2 }, history.Revisions.Select(rev => rev.ChangeSet));
        // The branch table is keyed by BranchId, so the revision's own BranchId finds /main.
        Assert.Equal("/main", history.Branches[revision.BranchId].Name);
    }

    [Fact]
    public void SwitchToANewBranchAndBackKeepsEveryFile()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("switch");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

        // The new branch starts from changeset 1.
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs"), "class Enemy { int speed; }\n");
        long onTask = StandInFixture.CheckIn(wkInfo, "speed").LastCreatedChangesetId;
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);

        Assert.Equal(task.Id, Plastic.API.GetChangesetInfoFromId(wkInfo, onTask).BranchId);
        // Back on /main the workspace loads changeset 1 again, so the edit made on the task branch
        // is gone from disk.
        Assert.Equal(1, Plastic.API.GetLoadedChangeset(wkInfo));
        Assert.Equal("class Enemy { }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs")));
        Assert.True(File.Exists(StandInFixture.PathOf(wkInfo, "Player.cs")));
        Assert.Empty(StandInFixture.Status(wkInfo));
        // A branch that doesn't exist gives null instead of an exception.
        Assert.Null(Plastic.API.GetBranchInfo(repSpec, "/main/nope"));
    }

    [Fact]
    public void UpdateOfASecondWorkspaceDownloadsEveryFile()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("update");
        // That is 4 × 1024 × 1024 + 1000 = 4195304 bytes, and the fixed seed makes the content the
        // same on every run.
        byte[] texture = new byte[4 * 1024 * 1024 + 1000];   // more than one segment
        new Random(7).NextBytes(texture);
        File.WriteAllBytes(StandInFixture.PathOf(wkInfo, "texture.bin"), texture);
        StandInFixture.CheckIn(wkInfo, "texture");
        // The second workspace is created on the same repository only after the texture check-in,
        // so an update must download all three files.
        WorkspaceInfo other = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "update2"), "update2", Plastic.API.GetRepositorySpec(wkInfo).ToString());

        Plastic.API.UpdateToLatest(other, UpdateFlags.None, null, null);

        Assert.Equal("class Player { }\n", File.ReadAllText(StandInFixture.PathOf(other, "Player.cs")));
        Assert.Equal("class Enemy { }\n", File.ReadAllText(StandInFixture.PathOf(other, "Enemy.cs")));
        Assert.Equal(texture, File.ReadAllBytes(StandInFixture.PathOf(other, "texture.bin")));
        // Changeset 2 is the texture check-in.
        Assert.Equal(2, Plastic.API.GetLoadedChangeset(other));
        Assert.Empty(StandInFixture.Status(other));
    }

    [Fact]
    public void CheckinThatTheServerRefusesIsReportedAsFailed()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("refused");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        // This workspace is created before the "lives" check-in, so it stays loaded at changeset
        // 1.
        WorkspaceInfo behind = mFixture.OtherWorkspace(wkInfo, "refused2");
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(wkInfo, "lives");

        File.WriteAllText(StandInFixture.PathOf(behind, "Enemy.cs"), "class Enemy { int speed; }\n");

        // The edit in the workspace that is behind touches another file, yet its check-in is
        // refused as needing a merge.
        Assert.Throws<CmMergeNeededException>(() => StandInFixture.CheckIn(behind, "speed"));
        // The head of /main stays at the "lives" changeset, so the refused check-in created
        // nothing.
        Assert.Equal(2, Plastic.API.GetBranchInfo(repSpec, "/main").Changeset);
    }

    [Fact]
    public void LabelMarksTheChangesetItIsGiven()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("label");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

        MarkerInfo label = Plastic.API.MkLabel(repSpec, "v1", 1, "first");

        Assert.Equal(1, label.Changeset);
        Assert.Equal("alice", label.Owner.Data);
        // A second label named v1 fails even on a different changeset.
        Assert.ThrowsAny<Exception>(() => Plastic.API.MkLabel(repSpec, "v1", 0, "again"));
    }

    [Fact]
    public void TriggersAreListedByKindInTheOrderOfTheirPositions()
    {
        BaseCommandsImpl commands = new BaseCommandsImpl();
        // Triggers are created out of position order (5 before 2), and a mkbranch trigger is added
        // that the filtered query must leave out.
        commands.MkTrigger(NewTrigger("second", 5), mFixture.Server);
        commands.MkTrigger(NewTrigger("first", 2), mFixture.Server);
        commands.MkTrigger(new TriggerInfo
        {
            Name = "other", Type = EnumTriggerType.mkbranch, EventType = EnumTriggerEventType.after, Path = "echo"
        }, mFixture.Server);

        TriggerInfo[] triggers = commands.QueryTrigger(
            EnumTriggerType.checkin, EnumTriggerEventType.before, mFixture.Server);

        // The result is ordered by Position, not by the order of creation.
        Assert.Equal(new[] { "first", "second" }, triggers.Select(trigger => trigger.Name));
        // The unfiltered count of 3 also relies on the quoted-path test removing its trigger in
        // finally.
        Assert.Equal(3, commands.QueryTrigger(mFixture.Server).Length);
    }

    [Fact]
    public void BeforeUpdateTriggerGetsAWorkspacePathWithDoubleQuotesAsOneArgument()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("quoted");
        // The workspace folder name contains double quotes, which the trigger's argument must
        // survive.
        WorkspaceInfo other = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "the \"big\" game"), "quoted2", Plastic.API.GetRepositorySpec(wkInfo).ToString());
        string script = Path.Combine(mFixture.Work, "onepath.sh");
        // The script exits 0 only when it gets exactly one argument and that argument is an
        // existing directory.
        File.WriteAllText(script, "[ $# -eq 1 ] && [ -d \"$1\" ]\n");
        BaseCommandsImpl commands = new BaseCommandsImpl();
        TriggerInfo trigger = commands.MkTrigger(new TriggerInfo
        {
            Name = "onepath", Type = EnumTriggerType.update, EventType = EnumTriggerEventType.before,
            Path = "/bin/sh " + script + " @WKSPACE_PATH"
        }, mFixture.Server);

        try
        {
            // The assertion after the update treats the downloaded Player.cs as the sign that the
            // before-update script accepted its argument.
            Plastic.API.UpdateToLatest(other, UpdateFlags.None, null, null);
        }
        finally
        {
            // Removing the trigger in finally keeps it from running on updates in other tests.
            commands.RemoveTrigger(trigger, mFixture.Server);
        }

        Assert.Equal("class Player { }\n", File.ReadAllText(StandInFixture.PathOf(other, "Player.cs")));
    }

    [Fact]
    public void FileOutsideTheWorkspaceIsNotAdded()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("outside");
        // The file sits in the fixture's work folder, outside any workspace root.
        string outside = Path.Combine(mFixture.Work, "outside.cs");
        File.WriteAllText(outside, "class Outside { }\n");

        IList checkouts;
        Assert.ThrowsAny<Exception>(() => Plastic.API.Add(new[] { outside }, new AddOptions(), out checkouts));
        Assert.Null(Plastic.API.GetWorkspaceFromPath(outside));
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        // Reset drops the cached connection so the next call signs in again with the saved wrong
        // password.
        ConfigurationActions.SaveClientConfig(mFixture.Server, SEIDWorkingMode.UPWorkingMode, "alice", "wrong");
        CmConnection.Reset();
        try
        {
            Assert.Throws<CmInvalidPasswordException>(() => Plastic.API.GetAllRepositories(mFixture.Server, true));
        }
        finally
        {
            // The working config is restored, the connection reset and the client handlers
            // registered again for the tests that follow.
            ConfigurationActions.SaveClientConfig(mFixture.Server, SEIDWorkingMode.UPWorkingMode, "alice", "s3cret");
            CmConnection.Reset();
            ClientHandlers.Register();
        }
    }

    [Fact]
    public void CredentialsCheckPassesForTheRightPasswordAndIsRefusedForAWrongOne()
    {
        Assert.Null(CheckCredentials("s3cret"));
        // The dialog shows exactly the message of an invalid-password exception for the configured
        // user.
        Assert.Equal(new CmInvalidPasswordException("alice").Message, CheckCredentials("wrong"));
    }

    // As the single sign-on dialog signs in on a server: the client config it saves is in that sign-on's working mode.
    [Fact]
    public void SingleSignOnSavesTheClientConfigInTheSingleSignOnWorkingMode()
    {
        // One object serves as the notifier, the browser opener and the token source.
        SignedInAtBrowser user = new SignedInAtBrowser();
        try
        {
            new OAuthSignIn().SignInForProvider(mFixture.Server, SEIDWorkingMode.SSOWorkingMode,
                new Uri("http://127.0.0.1/sign-in"), Guid.NewGuid(), string.Empty, string.Empty,
                OAuthSignIn.Mode.SingleSignOn, new CoreTests.NoProgress(), user, user, new OAuthSignIn.SaveConfiguration(),
                CmConnection.Get(), user, null);

            // The sign-in reached SuccessForSSO, which records the server it was called with.
            Assert.Equal(mFixture.Server, user.SignedOnServer);
            Assert.Equal("SSOWorkingMode", ClientConfig.Get().GetClientConfigData().WorkingMode);
            // The security config holds the user name from the token handed back by
            // TryGetFromState.
            Assert.Equal("alice", ClientConfig.Get().GetClientConfigData().SecurityConfig);
        }
        finally
        {
            ConfigurationActions.SaveClientConfig(mFixture.Server, SEIDWorkingMode.UPWorkingMode, "alice", "s3cret");
            CmConnection.Reset();
            ClientHandlers.Register();
        }
    }

    // As the partial (Gluon) workspace's views do it: the selected changes go through the local changes applier, then
    // its paths are checked in or undone.
    [Fact]
    public void PartialWorkspaceChecksInACheckedOutEditAndUndoPutsAnotherBack()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("partial");
        // Marking the workspace as a partial one makes the check-in and undo below run in that
        // mode.
        Plastic.API.SetAsGluonWorkspace(wkInfo);
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        Plastic.API.Checkout(new[] { player, enemy });
        File.WriteAllText(player, "class Player { int lives; }\n");
        File.WriteAllText(enemy, "class Enemy { int speed; }\n");
        // The status is taken once, and both operations then pick their own file from that same
        // list.
        List<ChangeInfo> changes = StandInFixture.Status(wkInfo);

        LocalChangesApplierResult undo = LocalChangesApplier.ApplyLocalChanges(
            wkInfo, changes.FindAll(change => change.Path == enemy), LocalChangesApplier.Operation.UndoCheckout);
        Plastic.API.UndoCheckout(wkInfo, undo.PendingChangesPaths, undo.SkippedLocks, false, false);
        string message;
        // Only Player.cs goes through the applier's Checkin operation, since Enemy.cs was undone
        // above.
        CheckinTree checkin = new Codice.Client.GameUI.Checkin.CheckinOperation(wkInfo, new CheckinProgress(), false, false)
            .Checkin(LocalChangesApplier.ApplyLocalChanges(wkInfo, changes.FindAll(change => change.Path == player),
                LocalChangesApplier.Operation.Checkin).PendingChangesPaths.ToArray(), "lives", null, out message);

        Assert.Equal(checkin.CreatedChangesetId, Plastic.API.GetWorkspaceTreeNode(player).RevInfo.Changeset);
        Assert.Equal("lives", Plastic.API.GetChangesetInfoFromId(wkInfo, checkin.CreatedChangesetId).Comment);
        // The undo restored Enemy.cs to its checked-in text, and the check-in left it untouched.
        Assert.Equal("class Enemy { }\n", File.ReadAllText(enemy));
        Assert.Empty(StandInFixture.Status(wkInfo));
    }

    [Fact]
    public void ServerStoppedRightAfterStartAcceptsNoConnection()
    {
        int[] ports = new int[3];
        for (int i = 0; i < ports.Length; i++)
        {
            // Binding a listener to port 0 gets a free port from the system, and stopping the
            // listener hands that port to the server.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ports[i] = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            IPlasticProtocolServer server = new ServerBasedOnTcpSocket(null, FlexibleBufferPool.Shared, null, null,
                new IPEndPoint(IPAddress.Loopback, ports[i]), new SocketSettings(), true, false, AcceptLoopParams.None);

            // Each server is stopped right after it starts, three times over, to test Stop during
            // startup.
            server.Start();
            server.Stop();
        }
        // The pause lets any late accept loop open a socket before the probes run.
        Thread.Sleep(500);

        foreach (int port in ports)
            Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", port).Close());
    }

    [Fact]
    public void CallsAboutOnceASecondCountOnlyTheLastMinute()
    {
        MonitorStats stats = new MonitorStats();
        DateTime start = new DateTime(2024, 5, 6, 10, 0, 0, DateTimeKind.Utc);
        // Calls come at 700, 1000 and 2400 ms of every 3000 ms period for 100 periods, which makes
        // 300 calls in 300 s, about one a second.
        for (int period = 0; period < 100; period++)
            foreach (int ms in new[] { 700, 1000, 2400 })
                Call(stats, start.AddMilliseconds(3000 * period + ms));

        // A 60 s window ending at 299400 ms covers 20 periods of three calls, so 60 calls are
        // counted.
        Assert.Equal(60, stats.GetCurrentData(start.AddMilliseconds(299400)).LastMinuteRequestCount);
    }

    [Fact]
    public void CallsAfterAPauseLongerThanAMinuteAreAllCounted()
    {
        MonitorStats stats = new MonitorStats();
        DateTime start = new DateTime(2024, 5, 6, 10, 0, 0, DateTimeKind.Utc);
        // 120 calls, one a second, end at 119 s, more than three minutes before the query.
        for (int second = 0; second < 120; second++)
            Call(stats, start.AddSeconds(second));
        for (int second = 300; second < 330; second++)
            Call(stats, start.AddSeconds(second));

        // Only the 30 calls from 300 s to 329 s fall within the minute ending at 329 s, and all of
        // them count.
        Assert.Equal(30, stats.GetCurrentData(start.AddSeconds(329)).LastMinuteRequestCount);
    }

    [Fact]
    public void ServerWhoseNameStartsLikeTheTubePrefixIsAPlainHost()
    {
        // The name only begins with the letters "tube" and has no colon after them, so it parses
        // as an ordinary host and port.
        PlasticServer server = new BuildPlasticServer().FromString("tubeworks:8087");

        Assert.Equal("tubeworks", server.Host);
        Assert.Equal(8087, server.Port);
        Assert.False(server.IsTube);
        Assert.True(new BuildPlasticServer().FromString("tube:alice").IsTube);
    }

    /// <summary>
    /// Records one GetObjectData call from the loopback address at the given time, with that same
    /// time passed to Add.
    /// </summary>
    static void Call(MonitorStats stats, DateTime utcNow)
    {
        stats.Add(new PlasticMethodCall("plastic", PlasticMethods.GetObjectData, "127.0.0.1", IPAddress.Loopback,
            0, false, false, false, false, false, utcNow), 5, 1, utcNow);
    }

    // As the configuration dialog's button checks them: the error it shows, or null when it shows none.
    string CheckCredentials(string password)
    {
        // The assistant is told the server before the click, because the check runs against it.
        ConfigurationDialogUserAssistant assistant = new ConfigurationDialogUserAssistant();
        assistant.OnServerChanged(mFixture.Server);
        string error = null;
        // Only the third callback keeps its message; every other callback ignores what it is
        // given.
        ConfigurationCheckCredentialsButtonClickEvent.Click(
            SEIDWorkingMode.UPWorkingMode, "alice", password, Edition.Team, assistant, () => { },
            message => error = message, message => { }, () => { }, message => { }, () => { }, () => { },
            mode => { }, connected => { }, null, CmConnection.Get());
        return error;
    }

    static TriggerInfo NewTrigger(string name, int position)
    {
        return new TriggerInfo
        {
            Name = name, Type = EnumTriggerType.checkin, EventType = EnumTriggerEventType.before,
            Path = "echo " + name, Position = position
        };
    }

    // The user at the browser, signed in at once: the sign-in's first poll gets the token.
    class SignedInAtBrowser : OAuthSignIn.INotify, OAuthSignIn.IOpenBrowser, IGetOauthToken
    {
        /// <summary>
        /// Set by SuccessForSSO, so a test can see which server the sign-on finished on.
        /// </summary>
        internal string SignedOnServer;

        /// <summary>
        /// Hands back a token on the first poll for any server and state, as if the user had
        /// already signed in.
        /// </summary>
        public bool TryGetFromState(string server, string state, out OauthTokenInfo tokenInfo)
        {
            tokenInfo = new OauthTokenInfo("alice", "token-of-alice");
            return true;
        }

        public void TryOpen(string url) { }
        public void SuccessForSSO(string server) { SignedOnServer = server; }
        public void SuccessForConfigure(List<string> servers, bool canCreateAnOrganization,
            string userName, string accessToken) { }
        public void SuccessForProfile(string email) { }
        public void SuccessForCredentials(string email, string accessToken) { }
        public void SuccessForHomeView(string user) { }
        public void Cancel(string errorMessage) { }
    }

    readonly StandInFixture mFixture;
}
