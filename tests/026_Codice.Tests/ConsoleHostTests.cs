using System;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;
using PlasticGui;
using Xunit;

// The console commands as the host program `cm` runs them: a command line in, an exit code and output back.
[Collection("stand-in server")]
public class ConsoleHostTests
{
    /// <summary>
    /// xUnit injects the collection's shared fixture, so every test uses the same server and Work
    /// folder.
    /// </summary>
    public ConsoleHostTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void HelpAndAnUnknownCommandListTheCommands()
    {
        (int exitCode, string output) = StandInFixture.Cm(mFixture.Work, "help");
        // Plain help exits with 0 and lists workspacestatus, but not wktreenodestatus.
        Assert.Equal(0, exitCode);
        Assert.Contains("workspacestatus", output);
        Assert.DoesNotContain("wktreenodestatus", output);

        (exitCode, output) = StandInFixture.Cm(mFixture.Work, "nosuch");
        // An unknown command exits with 1 and still lists the commands, partial among them.
        Assert.Equal(1, exitCode);
        Assert.Contains("Unknown command 'nosuch'", output);
        Assert.Contains("partial", output);

        (exitCode, output) = StandInFixture.Cm(mFixture.Work, "help", "branch", "create");
        Assert.Equal(0, exitCode);
        // Help for a subcommand prints its help key CMD_HELP_BRANCH_CREATE as it is.
        Assert.Contains("CMD_HELP_BRANCH_CREATE", output);
    }

    [Fact]
    public void RepositoryAndWorkspaceAreCreatedListedRenamedAndDeleted()
    {
        Assert.Equal(0, StandInFixture.Cm(mFixture.Work, "repository", "create", "hostrep").ExitCode);
        // A listed repository appears as name@server.
        Assert.Contains($"hostrep@{mFixture.Server}", StandInFixture.Cm(mFixture.Work, "repository", "list").Output);

        string wkPath = Path.Combine(mFixture.Work, "hostwk");
        // The workspace is bound to the new repository by --repository=name@server.
        Assert.Equal(0, StandInFixture.Cm(
            mFixture.Work, "workspace", "create", "hostwk", wkPath, $"--repository=hostrep@{mFixture.Server}").ExitCode);
        Assert.Contains(wkPath, StandInFixture.Cm(mFixture.Work, "workspace", "list").Output);

        Ok(mFixture.Work, "workspace", "rename", "hostwk", "hostwk2");
        Assert.Contains("hostwk2@", Ok(mFixture.Work, "workspace", "list"));
        // After the rename, delete is given the new name with the wk: prefix.
        Ok(mFixture.Work, "workspace", "delete", "wk:hostwk2");
        Assert.DoesNotContain(wkPath, Ok(mFixture.Work, "workspace", "list"));
    }

    [Fact]
    public void StatusFileinfoAndGetstatusTellEachKindOfPendingChange()
    {
        // The workspace starts with Player.cs and Enemy.cs checked in; Boss.cs is left private,
        // Npc.cs is added, Player.cs is checked out and Enemy.cs is edited without a checkout.
        string wk = Workspace("hoststatus");
        File.WriteAllText(Path.Combine(wk, "Assets", "Boss.cs"), "class Boss { }\n");
        File.WriteAllText(Path.Combine(wk, "Assets", "Npc.cs"), "class Npc { }\n");
        Ok(wk, "add", "Assets/Npc.cs");
        Ok(wk, "checkout", "Assets/Player.cs");
        File.AppendAllText(Path.Combine(wk, "Assets", "Enemy.cs"), "// edited\n");
        // Added files that are then deleted or renamed on disk.
        File.WriteAllText(Path.Combine(wk, "Assets", "Gone.cs"), "class Gone { }\n");
        File.WriteAllText(Path.Combine(wk, "Assets", "Fresh.cs"), "class Fresh { }\n");
        Ok(wk, "add", "Assets/Gone.cs", "Assets/Fresh.cs");
        // Gone.cs and Fresh.cs were added and then deleted or renamed on disk. Both show as
        // RemovedLocally, and the renamed copy shows only as a private file, not as a move.
        File.Delete(Path.Combine(wk, "Assets", "Gone.cs"));
        File.Move(Path.Combine(wk, "Assets", "Fresh.cs"), Path.Combine(wk, "Assets", "Renamed.cs"));

        string[] lines = Ok(wk, "workspacestatus").Split('\n');
        Assert.Contains(lines, line => line.Contains("RemovedLocally") && line.Contains("Assets/Gone.cs"));
        Assert.Contains(lines, line => line.Contains("RemovedLocally") && line.Contains("Assets/Fresh.cs"));
        Assert.Contains(lines, line => line.Contains("Private") && line.Contains("Assets/Renamed.cs"));
        Assert.Contains(lines, line => line.Contains("Private") && line.Contains("Assets/Boss.cs"));
        Assert.Contains(lines, line => line.Contains("Added") && line.Contains("Assets/Npc.cs"));
        Assert.Contains(lines, line => line.Contains("CheckedOut") && line.Contains("Assets/Player.cs"));
        Assert.Contains(lines, line => line.Contains("Changed") && line.Contains("Assets/Enemy.cs"));

        Assert.Contains("Status: added", Ok(wk, "fileinfo", "Assets/Npc.cs"));
        Assert.Contains("Status: checked-out", Ok(wk, "fileinfo", "Assets/Player.cs"));

        // With --format={1}, the three files, which are private, added and changed, must print
        // three distinct non-empty lines.
        string statuses = Ok(wk, "getstatus", "--format={1}", "Assets/Boss.cs", "Assets/Npc.cs", "Assets/Enemy.cs");
        Assert.Equal(3, statuses.Split('\n').Select(line => line.Trim()).Where(line => line != "").Distinct().Count());
    }

    [Fact]
    public void AddCheckoutMoveRemoveAndUndoChangeTheWorkspace()
    {
        string wk = Workspace("hostops");
        string player = Path.Combine(wk, "Assets", "Player.cs");
        File.WriteAllText(Path.Combine(wk, "Assets", "Boss.cs"), "class Boss { }\n");

        Assert.Contains("CmdMessageAddItemadded", Ok(wk, "add", "Assets/Boss.cs"));
        Ok(wk, "checkout", "Assets/Player.cs");
        File.WriteAllText(player, "class Player { int lives; }\n");
        // move takes absolute paths and moves the file on disk as well.
        Ok(wk, "move", Path.Combine(wk, "Assets", "Enemy.cs"), Path.Combine(wk, "Assets", "Foe.cs"));
        Assert.True(File.Exists(Path.Combine(wk, "Assets", "Foe.cs")));
        // Read back from the workspace's files, as the next cm process reads them.
        WorkspaceTreeCache.CleanTrees();
        // (?m) lets ^ match at each line start, with leading spaces allowed before "Moved".
        Assert.Matches(@"(?m)^ *Moved .*Assets/Enemy.cs -> Assets/Foe.cs", Ok(wk, "workspacestatus"));

        Ok(wk, "undocheckout", "Assets/Player.cs");
        // undocheckout throws away the edit and puts the checked-in content back.
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
        Ok(wk, "remove", "Assets/Player.cs");
        Assert.False(File.Exists(player));

        // undo -R on the workspace root reverts the pending move, removal and add together.
        Ok(wk, "undo", "-R", wk);
        Assert.True(File.Exists(player));
        Assert.True(File.Exists(Path.Combine(wk, "Assets", "Enemy.cs")));
        // Whatever the undone changes leave behind, none of it is listed among controlled changes.
        Assert.DoesNotContain("Assets/", Ok(wk, "workspacestatus", "--controlledchanged"));
    }

    [Fact]
    public void ApplylocalTurnsChangesMadeOnDiskIntoPendingChanges()
    {
        string wk = Workspace("hostapply");
        // The move is made on disk only; applylocal turns it into a pending move, and the cache is
        // cleared before status reads it.
        File.Move(Path.Combine(wk, "Assets", "Enemy.cs"), Path.Combine(wk, "Assets", "Foe.cs"));
        Ok(wk, "applylocal");
        WorkspaceTreeCache.CleanTrees();
        Assert.Matches(@"(?m)^ *Moved .*Assets/Enemy.cs -> Assets/Foe.cs", Ok(wk, "workspacestatus"));

        File.Delete(Path.Combine(wk, "Assets", "Player.cs"));
        Ok(wk, "applylocal");
        string[] lines = Ok(wk, "workspacestatus").Split('\n');
        // "Removed " with its trailing space keeps this from matching "RemovedLocally".
        Assert.Contains(lines, line => line.Contains("Removed ") && line.Contains("Assets/Player.cs"));

        // Into a new folder: the move's dependencies, the private folder, are applied with it.
        Directory.CreateDirectory(Path.Combine(wk, "Assets", "Foes"));
        File.Move(Path.Combine(wk, "Assets", "Foe.cs"), Path.Combine(wk, "Assets", "Foes", "Foe.cs"));
        // Without --dependencies the new private folder would not be applied along with the move
        // into it.
        Ok(wk, "applylocal", "--dependencies");
        WorkspaceTreeCache.CleanTrees();
        lines = Ok(wk, "workspacestatus").Split('\n');
        Assert.Contains(lines, line => line.Contains("Moved ") && line.Contains("Assets/Enemy.cs -> Assets/Foes/Foe.cs"));
        Assert.Contains(lines, line => line.Contains("Added ") && line.Contains("Assets/Foes"));
    }

    [Fact]
    public void PartialWorkspaceIsConfiguredUpdatedCheckedInAndSwitched()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostpartial");
        string wk = wkInfo.ClientPath;
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "hostpartial2");

        // "+/" includes the whole tree, then "-/Assets/Enemy.cs" excludes one file, which is
        // removed from disk.
        Ok(wk, "partial", "configure", "+/");
        Ok(wk, "partial", "configure", "-/Assets/Enemy.cs");
        Assert.False(File.Exists(StandInFixture.PathOf(wkInfo, "Enemy.cs")));

        File.WriteAllText(StandInFixture.PathOf(other, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(other, "lives");
        // The second workspace's check-in reaches this one through partial update.
        Ok(wk, "partial", "update");
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));

        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Boss.cs"), "class Boss { }\n");
        Ok(wk, "partial", "checkin", "--private", "-c=boss");
        // cs:1 comes from the fixture and cs:2 from the other workspace, so this private-file
        // check-in is changeset 3.
        Assert.Contains("RevisionChangeset: 3", Ok(wk, "fileinfo", "Assets/Boss.cs"));

        Ok(wk, "branch", "create", "/main/art", "--changeset=cs:1");
        Ok(wk, "partial", "switch", "br:/main/art");
        // The branch starts at cs:1, so switching to it brings back the original Player.cs.
        Assert.Equal("class Player { }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
    }

    [Fact]
    public void ChangelistsAreCreatedFilledAndDeleted()
    {
        string wk = Workspace("hostchangelists");
        Ok(wk, "checkout", "Assets/Player.cs");
        Ok(wk, "changelist", "create", "art", "the art");
        Ok(wk, "changelist", "art", "add", "Assets/Player.cs");

        string status = Ok(wk, "workspacestatus", "--changelists");
        Assert.Contains("Assets/Player.cs", status.Substring(status.IndexOf("Changelist: art")));

        Ok(wk, "changelist", "delete", "art");
        Assert.DoesNotContain("art", Ok(wk, "changelist"));
    }

    [Fact]
    public void ShelveIsCreatedAndAppliedBack()
    {
        string wk = Workspace("hostshelves");
        string player = Path.Combine(wk, "Assets", "Player.cs");
        Ok(wk, "checkout", "Assets/Player.cs");
        File.WriteAllText(player, "class Player { int lives; }\n");

        Ok(wk, "shelveset", "create", "-c=lives", "Assets/Player.cs");
        Ok(wk, "undo", "Assets/Player.cs");
        Assert.Equal("class Player { }\n", File.ReadAllText(player));

        // The shelve's number, as the user finds it.
        string shelve = Ok(wk, "find", "shelves", "where", "comment='lives'", "--format={shelveid}", "--nototal").Trim();
        Ok(wk, "shelveset", "apply", "sh:" + shelve);
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(player));
    }

    [Fact]
    public void AnnotateHistoryAndDiffShowTheChangesets()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hosthistory");
        string wk = wkInfo.ClientPath;
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// lives\n");
        StandInFixture.CheckIn(wkInfo, "lives");

        string[] annotated = Ok(wk, "annotate", "Assets/Player.cs").Trim().Split('\n');
        // The first line comes from cs:1 and the appended line from cs:2.
        Assert.Contains("#1", annotated[0]);
        Assert.Contains("#2", annotated[1]);

        string history = Ok(wk, "history", "Assets/Player.cs");
        Assert.Contains("CS:1", history);
        Assert.Contains("CS:2", history);

        // A diff between changesets prints one line per changed item: a status letter and the
        // quoted path.
        Assert.Equal("C \"Assets/Player.cs\"", Ok(wk, "diff", "cs:1", "cs:2").Trim());
    }

    [Fact]
    public void BranchIsCreatedFromAChangesetAndMainIsShown()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostbranches");
        Ok(wkInfo.ClientPath, "branch", "create", "/main/task1", "--changeset=cs:1");

        BranchInfo task = Plastic.API.GetBranchInfo(Plastic.API.GetRepositorySpec(wkInfo), "/main/task1");
        // The new branch's base changeset, read through the client API, is 1.
        Assert.Equal(1, task.Changeset);
        // The trailing space in "/main " keeps /main/task1 from satisfying the check.
        Assert.Contains("/main ", Ok(wkInfo.ClientPath, "branch", "showmain"));
    }

    [Fact]
    public void MergeOfABranchChangesTheWorkspaceAndShowmergesListsTheBranch()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostmerge");
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "hostmerge2");
        Ok(other.ClientPath, "branch", "create", "/main/fix", "--changeset=cs:1");
        Ok(other.ClientPath, "switch", "br:/main/fix");
        File.WriteAllText(StandInFixture.PathOf(other, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(other, "lives");

        // --merge applies the branch's changes to the workspace files.
        Ok(wkInfo.ClientPath, "merge", "br:/main/fix", "--merge");

        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
        Assert.Contains("/main/fix", Ok(wkInfo.ClientPath, "branch", "showmerges"));
    }

    [Fact]
    public void UpdateSwitchAndSelectorsMoveTheWorkspace()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostupdate");
        string wk = wkInfo.ClientPath;
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "hostupdate2");
        File.WriteAllText(StandInFixture.PathOf(other, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(other, "lives");

        Ok(wk, "update");
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));

        Ok(wk, "branch", "create", "/main/old", "--changeset=cs:1");
        Ok(wk, "switch", "br:/main/old");
        Assert.Equal("class Player { }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
        // showselector prints the branch name in double quotes.
        Assert.Contains("\"/main/old\"", Ok(wk, "showselector"));

        string selector = Path.Combine(mFixture.Work, "hostupdate.selector");
        // A selector with three nested rules (repository, path, smartbranch /main), each indented
        // two more spaces; setting it moves the workspace back to the head of /main.
        File.WriteAllText(selector, "repository \"hostupdate\"\n  path \"/\"\n    smartbranch \"/main\"\n");
        Ok(wk, "setselector", "--file=" + selector);
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
        Assert.DoesNotContain("/main/old", Ok(wk, "showselector"));
    }

    [Fact]
    public void FindPrintsTheChangesetsMeetingTheConditionInTheFormat()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostfind");
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// lives\n");
        StandInFixture.CheckIn(wkInfo, "lives");

        // The query is passed as one argument; "> 1" excludes cs:1, and --nototal drops the total
        // line, so only "2:lives" remains.
        Assert.Equal("2:lives", Ok(wkInfo.ClientPath,
            "find", "changeset where changesetid > 1", "--format={changesetid}:{comment}", "--nototal").Trim());
    }

    [Fact]
    public void AttributeIsCreatedAndSetOnABranch()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostattributes");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        Ok(wkInfo.ClientPath, "attribute", "create", "status");
        Ok(wkInfo.ClientPath, "attribute", "set", "att:status", "br:/main", "done");

        BranchInfo main = Plastic.API.GetBranchInfo(repSpec, "/main");
        // Attribute values are read by the branch id, as name=value pairs; only the one just set
        // is expected.
        Assert.Equal(new[] { "status=done" }, Plastic.API.GetAttributeRealizations(repSpec, main.Id)
            .Select(value => value.AttributeName + "=" + value.Value));
    }

    [Fact]
    public void LockcreateLocksTheItemsForTheBranch()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostlocks");
        Ok(wkInfo.ClientPath, "lockcreate", "br:/main", "Assets/Player.cs");

        // The only listed lock is on Player.cs's item id.
        Assert.Equal(new[] { Plastic.API.GetWorkspaceTreeNode(StandInFixture.PathOf(wkInfo, "Player.cs")).RevInfo.ItemId },
            Plastic.API.ListLocks(Plastic.API.GetRepositorySpec(wkInfo)).Select(l => l.ItemId));
    }

    [Fact]
    public void LinktaskLinksATaskToAChangeset()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hostlinktask");
        Ok(wkInfo.ClientPath, "linktask", "cs:1", "ext", "1234");

        // --tasklist prints the tasks linked to cs:1 in "ext", one of them being 1234.
        Assert.Equal("1234", Ok(wkInfo.ClientPath, "linktask", "cs:1", "ext", "--tasklist").Trim());
    }

    [Fact]
    public void ConfigureClientWritesTheClientConfigAndGetconfigReadsIt()
    {
        // A first run: no client.conf yet.
        string clientConf = Ok(mFixture.Work, "getconfig", "location").Trim();
        // The file getconfig reported is deleted, so configureclient has to write a new one.
        File.Delete(clientConf);

        Ok(mFixture.Work, "configureclient", "--language=en", "--workingmode=UPWorkingMode",
            "--username=alice", "--password=s3cret", $"--server={mFixture.Server}");
        // Without the reset, the process would keep the options given on that command line, and
        // getconfig would not read the file.
        RestartClient();

        Assert.Contains($"<WorkspaceServer>{mFixture.Server}</WorkspaceServer>", File.ReadAllText(clientConf));
        // A config written without that option reads back as "no".
        Assert.Equal("no", Ok(mFixture.Work, "getconfig", "setfileasreadonly").Trim());
    }

    [Fact]
    public void ConfigureClientWritesTheClientConfItIsGivenAndACommandUsesIt()
    {
        // No client.conf in the user config folder: only the one the command line names.
        string clientConf = Ok(mFixture.Work, "getconfig", "location").Trim();
        string altConf = Path.Combine(mFixture.Work, "hostalt", "client.conf");
        // The user config is moved aside so that only altConf exists; finally moves it back and
        // resets the client, even when the test fails.
        File.Move(clientConf, clientConf + ".hostalt");
        try
        {
            Ok(mFixture.Work, "configureclient", "--clientconf=" + altConf, "--language=en",
                "--workingmode=UPWorkingMode", "--username=alice", "--password=s3cret", $"--server={mFixture.Server}");
            // The next process: its connection starts from the client config its command line names.
            ClientConfig.Reset();
            CmConnection.Reset();

            // Each command names the alternate config with --clientconf; the repository is created
            // and listed through it.
            Ok(mFixture.Work, "repository", "create", "hostaltrep", "--clientconf=" + altConf);
            Assert.Contains("hostaltrep@", Ok(mFixture.Work, "repository", "list", "--clientconf=" + altConf));
        }
        finally
        {
            File.Move(clientConf + ".hostalt", clientConf);
            RestartClient();
        }
    }

    [Fact]
    public void InteractiveConfigureClientAsksForTheUserAndPasswordAndRefusesAWrongOne()
    {
        string clientConf = Path.Combine(mFixture.Work, "hostasked", "client.conf");
        // Console input and the credentials handler are process-wide, so both are saved and put
        // back in finally.
        TextReader stdin = Console.In;
        AskCredentialsToUser.IGui gui = PlasticMethodExceptionHandling.GetCredentialsHandler();
        // As the program's start-up registers it.
        PlasticMethodExceptionHandling.InitializeAskCredentialsUi(new ConsoleAskCredentials());
        try
        {
            // Language, server, a wrong password, retry, the right one, no proxy.
            Console.SetIn(new StringReader($"1\n{mFixture.Server}\nalice\nwrong\n\nalice\ns3cret\n\n"));
            // The scripted input answers each prompt in turn; the first, wrong password is
            // refused, and after the retry the right one is accepted.
            string output = Ok(mFixture.Work, "configureclient", "--clientconf=" + clientConf);

            // The prompts print without line breaks, so the user prompt, password prompt and error
            // key run together.
            Assert.Contains("UpUserName: UpPassword: SECURITY_INVALID_PASSWORD", output);
            Assert.Contains($"<WorkspaceServer>{mFixture.Server}</WorkspaceServer>", File.ReadAllText(clientConf));
            // Only the start of the stored security entry, the user name and a colon, is checked.
            Assert.Contains("<SecurityConfig>alice:", File.ReadAllText(clientConf));
        }
        finally
        {
            Console.SetIn(stdin);
            PlasticMethodExceptionHandling.InitializeAskCredentialsUi(gui);
            RestartClient();
        }
    }

    [Fact]
    public void ProfileIsCreatedListedAndDeleted()
    {
        Ok(mFixture.Work, "profile", "create", $"--server={mFixture.Server}", "--username=alice",
            "--password=s3cret", "--workingmode=UPWorkingMode");
        RestartClient();

        // A listed profile row is its index 1, server, user and working mode, separated by two
        // spaces.
        Assert.Contains($"1  {mFixture.Server}  alice  UPWorkingMode", Ok(mFixture.Work, "profile", "list"));

        // A profile is deleted by its index from the list.
        Ok(mFixture.Work, "profile", "delete", "1");
        Assert.DoesNotContain(mFixture.Server, Ok(mFixture.Work, "profile", "list"));
    }

    [Fact]
    public void AddignorepatternMakesMatchingPrivateFilesIgnored()
    {
        string wk = Workspace("hostignore");
        File.WriteAllText(Path.Combine(wk, "Assets", "build.hostignored"), "output\n");
        // Before the pattern exists, the file shows up as private in status.
        Assert.Contains("build.hostignored", Ok(wk, "workspacestatus"));

        Ok(wk, "addignorepattern", "--allworkspaces", "*.hostignored");

        // --allworkspaces applies the pattern to this workspace too, so the matching file drops
        // out of status.
        Assert.DoesNotContain("build.hostignored", Ok(wk, "workspacestatus"));
    }

    readonly StandInFixture mFixture;

    // After a command line's own client options (--server, --username...), which last for its process, or a command
    // that starts a new connection: the client as the next `cm` process starts it.
    static void RestartClient()
    {
        // Also called from finally blocks, so the tests that follow in the collection start from
        // the restored config.
        ClientConfig.Reset();
        CmConnection.Reset();
        ClientHandlers.Register();
    }

    // A workspace of its own repository with Assets/Player.cs and Assets/Enemy.cs checked in as cs:1: its folder.
    string Workspace(string name)
    {
        return mFixture.NewWorkspace(name).ClientPath;
    }

    // A command line that must succeed: its output.
    static string Ok(string dir, params string[] args)
    {
        (int exitCode, string output) = StandInFixture.Cm(dir, args);
        // On failure the message shows the command's arguments and its output.
        Assert.True(exitCode == 0, string.Join(" ", args) + ": " + output);
        return output;
    }
}
