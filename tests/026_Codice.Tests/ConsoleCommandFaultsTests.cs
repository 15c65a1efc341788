/*
 * Tests that run console commands through StandInFixture.Cm and then check the exit code, the
 * printed text, the files on disk or the workspace status. Each test makes its own named
 * repository and workspace through the shared fixture, so one test's checkins are not seen by
 * another. The assertions rely on each new workspace holding Assets/Player.cs and Assets/Enemy.cs
 * from a first changeset commented "two scripts". Tests that change process-wide state, such as
 * standard input, restore it in a finally block.
 */
using System;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using Xunit;

// Console commands run through the console command host, with their command lines as a user types them in the
// workspace folder.
[Collection("stand-in server")]
public class ConsoleCommandFaultsTests
{
    /// <summary>
    /// The fixture is shared by every test in the collection; it holds the server and the Work
    /// folder.
    /// </summary>
    public ConsoleCommandFaultsTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void PartialCheckinAndShelveTakeTheChangedFilesGiven()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-partial");
        // The workspace is marked as a Gluon workspace, so the "partial" commands below apply to
        // it.
        Plastic.API.SetAsGluonWorkspace(wkInfo);
        string wk = wkInfo.ClientPath;

        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// lives\n");
        // The first partial checkin names its file, while the second takes the changed files with
        // --applychanged.
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "checkin", "Assets/Player.cs", "-c=lives").ExitCode);
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// more\n");
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "checkin", "--applychanged", "-c=more").ExitCode);

        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs"), "// speed\n");
        // A shelveset does not become a changeset, so the comment "speed" must not appear in the
        // list below.
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "shelveset", "create", "Assets/Enemy.cs", "-c=speed").ExitCode);

        // Each comment is followed by "|" and newlines are removed, so the string holds the
        // changesets in order: the initial one, then both checkins.
        Assert.Equal(
            "two scripts|lives|more|",
            StandInFixture.Cm(wk, "find", "changesets", "where", "changesetid>0", "--format={comment}|", "--nototal")
                .Output.Replace(Environment.NewLine, ""));
    }

    [Fact]
    public void PartialCheckinOfACheckedOutEditedFilePrintsNoIgnoredError()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-partial-co");
        string wk = wkInfo.ClientPath;
        // Configuring "+/" and updating loads the whole tree, so the checkout below works on a
        // loaded file.
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "configure", "+/").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "update").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "co", "Assets/Player.cs").ExitCode);
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// lives\n");

        (int exitCode, string output) = StandInFixture.Cm(wk, "partial", "checkin", "-c=lives", "Assets/Player.cs");

        Assert.Equal(0, exitCode);
        // The output is searched for the localization key name, which would appear in it if the
        // ignored-checkin message printed its key.
        Assert.DoesNotContain("CmdMessageCiIgnoredError", output);
    }

    [Fact]
    public void FindFillsTheRepositoryColumnOfItsDefaultFormats()
    {
        string wk = mFixture.NewWorkspace("orchard-find").ClientPath;

        // The default changeset format puts the repository name before the comment; the XML format
        // has a REPOSITORY element.
        Assert.Contains(" orchard-find two scripts", StandInFixture.Cm(wk, "find", "changesets").Output);
        Assert.Contains("<REPOSITORY>orchard-find</REPOSITORY>", StandInFixture.Cm(wk, "find", "branches", "--xml").Output);
    }

    [Fact]
    public void BranchCreateWithNoStartMakesTheBranchFromItsParentsHead()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-branch");
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// lives\n");
        // After this checkin, /main's head is changeset 2.
        StandInFixture.CheckIn(wkInfo, "lives");

        Assert.Equal(0, StandInFixture.Cm(wkInfo.ClientPath, "branch", "create", "/main/task1").ExitCode);

        // Both branches report changeset 2, so the new branch starts at its parent's head.
        Assert.Equal(
            "/main 2|/main/task1 2|",
            StandInFixture.Cm(wkInfo.ClientPath, "find", "branches", "--format={name} {changeset}|", "--nototal")
                .Output.Replace(Environment.NewLine, ""));
    }

    [Fact]
    public void MoveAndPartialMoveTakePathsRelativeToTheFolder()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-move");
        WorkspaceInfo partialWkInfo = mFixture.NewWorkspace("orchard-partial-move");
        Plastic.API.SetAsGluonWorkspace(partialWkInfo);

        // Both moves give paths relative to the workspace folder, where the command runs.
        Assert.Equal(0, StandInFixture.Cm(wkInfo.ClientPath, "move", "Assets/Enemy.cs", "Assets/Foe.cs").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(
            partialWkInfo.ClientPath, "partial", "mv", "Assets/Enemy.cs", "Assets/Foe.cs").ExitCode);

        foreach (WorkspaceInfo moved in new[] { wkInfo, partialWkInfo })
        {
            Assert.True(File.Exists(StandInFixture.PathOf(moved, "Foe.cs")));
            // Status must show exactly one change, at the new path, and that change must include
            // Moved.
            ChangeInfo change = Assert.Single(StandInFixture.Status(moved));
            Assert.Equal(StandInFixture.PathOf(moved, "Foe.cs"), change.Path);
            Assert.True(ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Moved));
        }
    }

    [Fact]
    public void RemoveOfACloakedFolderAndAFileDeletesOnlyTheFile()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-rm-cloaked");
        string wk = wkInfo.ClientPath;
        File.WriteAllText(Path.Combine(wk, "Readme.txt"), "read me\n");
        StandInFixture.CheckIn(wkInfo, "readme");
        // The cloaked.conf file lists /Assets, which cloaks the folder holding Player.cs.
        File.WriteAllText(Path.Combine(wk, "cloaked.conf"), "/Assets\n");

        // The exit code 1 reports that the cloaked folder was refused, yet the file given in the
        // same call is still removed.
        Assert.Equal(1, StandInFixture.Cm(wk, "remove", "Assets", "Readme.txt").ExitCode);

        // The cloaked folder's contents stay on disk, while Readme.txt is gone.
        Assert.True(File.Exists(StandInFixture.PathOf(wkInfo, "Player.cs")));
        Assert.False(File.Exists(Path.Combine(wk, "Readme.txt")));
    }

    [Fact]
    public void UndoDirOnlyRecursiveUndoesTheCheckoutOfAFolderBelow()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-undo-dironly");
        string wk = wkInfo.ClientPath;
        Directory.CreateDirectory(Path.Combine(wk, "Assets", "Sprites"));
        File.WriteAllText(StandInFixture.PathOf(wkInfo, Path.Combine("Sprites", "hero.txt")), "hero\n");
        StandInFixture.CheckIn(wkInfo, "sprites");
        // Only the Sprites folder is checked out; the undo runs on its parent Assets.
        Assert.Equal(0, StandInFixture.Cm(wk, "checkout", "Assets/Sprites").ExitCode);

        Assert.Equal(0, StandInFixture.Cm(wk, "undo", "--dir-only", "-r", "Assets").ExitCode);

        // An empty status shows that the recursive directory-only undo reached the folder below.
        Assert.Empty(StandInFixture.Status(wkInfo));
    }

    [Fact]
    public void WorkspaceDeleteAskingAtTheEndOfInputKeepsTheWorkspace()
    {
        string wk = mFixture.NewWorkspace("orchard-wkdelete").ClientPath;
        // Console.In is process-wide, so it is restored in the finally block even if the command
        // throws.
        TextReader stdin = Console.In;
        try
        {
            Console.SetIn(new EndOfInput());
            // The confirmation prompt reads end of input, so the command exits 0 without deleting;
            // a second read would throw instead of waiting.
            Assert.Equal(0, StandInFixture.Cm(wk, "workspace", "delete").ExitCode);
        }
        finally
        {
            Console.SetIn(stdin);
        }

        // The workspace still appears in the list run from the Work folder.
        Assert.Contains(wk, StandInFixture.Cm(mFixture.Work, "workspace", "list").Output);
    }

    [Fact]
    public void WorkspaceStatusWithoutChangesPrintsTheHeader()
    {
        string wk = mFixture.NewWorkspace("orchard-status").ClientPath;

        // Each of these four options must print the header line, which holds the workspace name
        // followed by "@".
        foreach (string option in new[] { "--header", "--nochanges", "--head", "--cset" })
        {
            (int exitCode, string output) = StandInFixture.Cm(wk, "workspacestatus", option);

            Assert.Equal(0, exitCode);
            Assert.Contains("orchard-status@", output);
        }
    }

    [Fact]
    public void GetStatusRecursiveGivesTheChildrensStatus()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("orchard-getstatus");
        // Notes.txt is a private file among the controlled ones.
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Notes.txt"), "private\n");

        // The format prints each path and its numeric status; empty entries are dropped before
        // sorting.
        string[] lines = StandInFixture.Cm(wkInfo.ClientPath, "getstatus", "-R", "--format={0} {1}", "Assets").Output
            .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        // The order of the output is not relied on, so lines are sorted by ordinal comparison; the
        // "Assets" line comes first because it is a prefix of the others.
        Array.Sort(lines, StringComparer.Ordinal);

        Assert.Equal(
            new[] {
                Path.Combine(wkInfo.ClientPath, "Assets") + " " + (int)Status.Controlled,
                StandInFixture.PathOf(wkInfo, "Enemy.cs") + " " + (int)Status.Controlled,
                StandInFixture.PathOf(wkInfo, "Notes.txt") + " " + (int)Status.NotControlled,
                StandInFixture.PathOf(wkInfo, "Player.cs") + " " + (int)Status.Controlled },
            lines);
    }

    [Fact]
    public void FileInfoOfAPrivateFolderGivesItsInfo()
    {
        string wk = mFixture.NewWorkspace("orchard-fileinfo").ClientPath;
        // The new folder is private, not controlled.
        Directory.CreateDirectory(Path.Combine(wk, "Assets", "Sprites"));

        (int exitCode, string output) = StandInFixture.Cm(wk, "fileinfo", "Assets/Sprites");

        Assert.Equal(0, exitCode);
        // A private folder is reported with "Size: 0" and exit code 0.
        Assert.Contains("Size: 0", output);
    }

    [Fact]
    public void FindPrivateOutsideAnyWorkspaceRefusesAsTheOtherCommandsDo()
    {
        // This folder is under Work but not inside any workspace.
        string outside = Path.Combine(mFixture.Work, "outside");
        Directory.CreateDirectory(outside);

        (int exitCode, string output) = StandInFixture.Cm(outside, "findprivate", outside);

        Assert.Equal(1, exitCode);
        // The whole output must be exactly the ISNOT_WK message for that path, followed by one
        // newline.
        Assert.Equal(new CmException("ISNOT_WK", outside).Message + Environment.NewLine, output);
    }

    [Fact]
    public void AddIgnorePatternWritesToTheWorkspaceIgnoreFile()
    {
        string wk = mFixture.NewWorkspace("orchard-ignore").ClientPath;

        // "--workspace=." is resolved from the command's folder, which is the workspace root.
        Assert.Equal(0, StandInFixture.Cm(wk, "addignorepattern", "--workspace=.", "*.bak").ExitCode);

        Assert.Contains("*.bak", File.ReadAllLines(Path.Combine(wk, "ignore.conf")));
    }

    [Fact]
    public void GetConfigExtensionPrefixWithNoIssueTrackerAnswersNone()
    {
        string wk = mFixture.NewWorkspace("orchard-config").ClientPath;

        // Without an issue tracker, the output is exactly "None" and a newline.
        Assert.Equal("None" + Environment.NewLine, StandInFixture.Cm(wk, "getconfig", "extensionprefix").Output);
    }

    [Fact]
    public void FastImportImportsBothChangesetsWithTheirFiles()
    {
        Plastic.API.CreateRepository(mFixture.Server, "orchard-import");
        string stream = Path.Combine(mFixture.Work, "orchard-import.txt");
        File.WriteAllText(stream, FAST_EXPORT_STREAM);

        // The repository exists before the import, and the stream is read from the file written
        // above.
        Assert.Equal(0, StandInFixture.Cm(
            mFixture.Work, "fastimport", "orchard-import@" + mFixture.Server, stream).ExitCode);

        // The two commit messages become the comments of changesets 1 and 2, in stream order.
        Assert.Equal(
            "first|second|",
            StandInFixture.Cm(mFixture.Work, "find", "changesets", "where", "changesetid>0", "on", "repository",
                "'orchard-import'", "--format={comment}|", "--nototal").Output.Replace(Environment.NewLine, ""));

        string wk = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "orchard-import"), "orchard-import", "orchard-import@" + mFixture.Server).ClientPath;
        // The repository's date is a minute before the first commit's.
        DateTime created = new DateTime(2023, 11, 14, 22, 12, 20, DateTimeKind.Utc).ToLocalTime();
        // The date is formatted in local time, since created was converted with ToLocalTime.
        Assert.Contains($"{created:MM/dd/yyyy HH:mm:ss} /main", StandInFixture.Cm(
            mFixture.Work, "find", "branches", "on", "repository", "'orchard-import'").Output);
        // /feature's commit sits on top of the first commit, so after switching to it both files
        // exist.
        Assert.Equal(0, StandInFixture.Cm(wk, "switch", "br:/feature").ExitCode);
        // The contents come from the blobs, including their trailing newline.
        Assert.Equal("hello\n", File.ReadAllText(Path.Combine(wk, "src", "deep", "a.txt")));
        Assert.Equal("bye\n", File.ReadAllText(Path.Combine(wk, "src", "deep", "b.txt")));
    }

    [Fact]
    public void FastImportReadsALineLongerThanAThousandBytes()
    {
        Plastic.API.CreateRepository(mFixture.Server, "orchard-import-long");
        string stream = Path.Combine(mFixture.Work, "orchard-import-long.txt");
        // Five segments of 200 characters joined by "/", plus "/a.txt", make 1010 characters, so
        // the "M 100644 :1 " line that carries it is 1022 bytes long.
        string longPath = string.Join("/", Enumerable.Repeat(new string('d', 200), 5)) + "/a.txt";
        // The path occurs once, in the first commit, so only that commit's line is lengthened.
        File.WriteAllText(stream, FAST_EXPORT_STREAM.Replace("src/deep/a.txt", longPath));

        Assert.Equal(0, StandInFixture.Cm(
            mFixture.Work, "fastimport", "orchard-import-long@" + mFixture.Server, stream).ExitCode);

        Assert.Equal(
            "first|second|",
            StandInFixture.Cm(mFixture.Work, "find", "changesets", "where", "changesetid>0", "on", "repository",
                "'orchard-import-long'", "--format={comment}|", "--nototal").Output.Replace(Environment.NewLine, ""));
    }

    [Fact]
    public void XlinkEditAndRulesOnAPathThatIsNoXlinkRefuse()
    {
        string wk = mFixture.NewWorkspace("orchard-xlink").ClientPath;
        // Assets is a plain folder, so every xlink edit and rule call on it must give this message
        // with its full path.
        string refusal = new CmException("CANNOT_EDIT_XLINK", Path.Combine(wk, "Assets")).Message + Environment.NewLine;

        // Tuple equality checks the exit code and the whole output together.
        Assert.Equal((1, refusal), StandInFixture.Cm(wk, "xlink", "-e", "Assets", "/", "br:/main"));
        Assert.Equal((1, refusal), StandInFixture.Cm(wk, "xlink", "-e", "Assets", "cs:1"));
        Assert.Equal((1, refusal), StandInFixture.Cm(wk, "xlink", "-ar", "Assets", "br:/main"));
        Assert.Equal((1, refusal), StandInFixture.Cm(wk, "xlink", "-dr", "Assets", "br:/main"));
    }

    // Standard input at its end; reading it again after the end fails the run instead of waiting forever.
    sealed class EndOfInput : TextReader
    {
        public override string ReadLine()
        {
            // A second read after the end throws, so a command that asks again fails instead of
            // blocking.
            if (mbAtEnd)
                throw new EndOfStreamException("read again after the end of input");

            // The first read reports end of input by returning null.
            mbAtEnd = true;
            return null;
        }

        bool mbAtEnd;
    }

    // Two commits of a fast-export stream, each on a branch of its own, the second on top of the first, with files in
    // nested folders.
    const string FAST_EXPORT_STREAM =
        "blob\nmark :1\ndata 6\nhello\n\n" +
        "commit refs/heads/master\nmark :2\nauthor Ann <ann@example.com> 1700000000 +0000\n" +
        "committer Ann <ann@example.com> 1700000000 +0000\ndata 5\nfirst\nM 100644 :1 src/deep/a.txt\n\n" +
        "blob\nmark :3\ndata 4\nbye\n\n" +
        "commit refs/heads/feature\nmark :4\nauthor Ann <ann@example.com> 1700000100 +0000\n" +
        "committer Ann <ann@example.com> 1700000100 +0000\ndata 6\nsecond\nfrom :2\nM 100644 :3 src/deep/b.txt\n\n";

    /// <summary>
    /// The fixture is shared with the other tests of the collection.
    /// </summary>
    readonly StandInFixture mFixture;
}
