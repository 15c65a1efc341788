using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe;
using PlasticPipe.Certificates;
using PlasticPipe.PlasticProtocol.Messages;
using Xunit;

// The console commands' calls on repositories, branches, labels, changesets, revisions, attributes and triggers,
// run by the console command host against the stand-in server, each read back through another command.
[Collection("stand-in server")]
public class StandInCallsTests
{
    public StandInCallsTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void RepositoriesAreRenamedDeletedAndAddedBackAndAnUnknownOneIsRefusedAtOnce()
    {
        string server = mFixture.Server, work = mFixture.Work;
        StandInFixture.Cm(work, "repository", "create", "orchard");

        // rename takes the full spec of the old repository but only the bare new name.
        Assert.Equal(0, StandInFixture.Cm(work, "repository", "rename", $"orchard@{server}", "grove").ExitCode);
        Assert.Contains($"grove@{server}", StandInFixture.Cm(work, "repository", "list").Output);
        Assert.Equal(0, StandInFixture.Cm(work, "repository", "delete", $"grove@{server}").ExitCode);
        // Checking for "grove" alone shows that the delete removed the renamed entry and did not
        // just hide it behind the old name.
        Assert.DoesNotContain("grove", StandInFixture.Cm(work, "repository", "list").Output);
        // add names grove first and orchard second, and the list must then show orchard@server
        // again.
        Assert.Equal(0, StandInFixture.Cm(work, "repository", "add", "grove", "orchard", server).ExitCode);
        Assert.Contains($"orchard@{server}", StandInFixture.Cm(work, "repository", "list").Output);
        Assert.Equal(0, StandInFixture.Cm(work, "checkconnection").ExitCode);

        // The stopwatch bounds the refusal: an unknown repository must fail with exit code 1 and
        // the REP_NOT_FOUND key in under five seconds, so a refusal that only comes after a long
        // wait also fails the test.
        Stopwatch watch = Stopwatch.StartNew();
        (int exitCode, string output) = StandInFixture.Cm(work, "showowner", $"rep:nosuch@{server}");
        Assert.Equal(1, exitCode);
        Assert.Contains("REP_NOT_FOUND", output);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void BranchesAreCreatedFromALabelRenamedAndDeletedAndLabelsMovedRenamedAndDeleted()
    {
        // The workspace's repository already holds cs:1, which the label below is put on.
        string wk = mFixture.NewWorkspace("branches").ClientPath;

        Assert.Equal(0, StandInFixture.Cm(wk, "label", "create", "lb:ripe", "cs:1").ExitCode);
        // The new branch starts from the changeset that the label ripe marks.
        Assert.Equal(0, StandInFixture.Cm(wk, "branch", "create", "br:/main/task2", "--label=ripe").ExitCode);
        // rename takes the full branch spec and only a new leaf name, so the branch becomes
        // /main/task3.
        Assert.Equal(0, StandInFixture.Cm(wk, "branch", "rename", "br:/main/task2", "task3").ExitCode);
        string branches = StandInFixture.Cm(wk, "find", "branches", "--nototal").Output;
        Assert.Contains("/main/task3", branches);
        // The absence of "task2" shows the branch was renamed and not copied.
        Assert.DoesNotContain("task2", branches);

        Assert.Equal(0, StandInFixture.Cm(wk, "branch", "delete", "br:/main/task3").ExitCode);
        Assert.DoesNotContain("task3", StandInFixture.Cm(wk, "find", "branches", "--nototal").Output);

        // Creating lb:ripe again, this time on cs:0, moves the existing label; the regex below
        // expects changeset 0 after the rename.
        Assert.Equal(0, StandInFixture.Cm(wk, "label", "create", "lb:ripe", "cs:0").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "label", "rename", "lb:ripe", "sweet").ExitCode);
        // The find output must show the renamed label on changeset 0 of /main.
        Assert.Matches(@" sweet +0 /main ", StandInFixture.Cm(wk, "find", "labels", "--nototal").Output);
        Assert.Equal(0, StandInFixture.Cm(wk, "label", "delete", "lb:sweet").ExitCode);
        Assert.DoesNotContain("sweet", StandInFixture.Cm(wk, "find", "labels", "--nototal").Output);
    }

    [Fact]
    public void ChangesetsAreEditedSwitchedToMovedDeletedMergedExploredAndShelvedFromAPartialWorkspace()
    {
        // cs:1 comes from NewWorkspace, and the check-in below makes cs:2 with the health field.
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("changesets");
        string wk = wkInfo.ClientPath, player = StandInFixture.PathOf(wkInfo, "Player.cs");
        File.WriteAllText(player, "class Player { int health; }\n");
        StandInFixture.CheckIn(wkInfo, "health");

        Assert.Equal(0, StandInFixture.Cm(wk, "changeset", "editcomment", "cs:2", "ripe").ExitCode);
        // Switching to cs:1 must rewrite Player.cs on disk to its cs:1 content.
        Assert.Equal(0, StandInFixture.Cm(wk, "switch", "cs:1").ExitCode);
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
        // The target branch /main/moved does not exist before this call.
        Assert.Equal(0, StandInFixture.Cm(wk, "changeset", "move", "cs:2", "br:/main/moved").ExitCode);
        // One row proves both steps: changeset 2 now sits on /main/moved and carries the edited
        // comment ripe.
        Assert.Matches(@"2 +/main/moved .* ripe", StandInFixture.Cm(wk, "find", "changesets", "--nototal").Output);
        // cs:2 has no children here, so it can be deleted, unlike cs:1 in
        // TheFirstShelveIsDeletedAndAChangesetWithChildrenIsStillRefused.
        Assert.Equal(0, StandInFixture.Cm(wk, "changeset", "delete", "cs:2").ExitCode);
        Assert.DoesNotContain("ripe", StandInFixture.Cm(wk, "find", "changesets", "--nototal").Output);

        // Setup steps whose exit codes are not checked: a branch from cs:1, a switch to it and a
        // speed check-in on it.
        StandInFixture.Cm(wk, "branch", "create", "br:/main/task2", "--changeset=cs:1");
        StandInFixture.Cm(wk, "switch", "br:/main/task2");
        File.WriteAllText(player, "class Player { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");
        // --merge applies the merge and -c gives the comment of the changeset that the merge
        // creates on /main.
        Assert.Equal(0, StandInFixture.Cm(wk, "merge", "br:/main/task2", "--to=br:/main", "--merge", "-c=merged").ExitCode);
        // Filtering to /main makes changeset 3 with the merge comment the row that must be found.
        Assert.Matches(@"3 +/main .* merged",
            StandInFixture.Cm(wk, "find", "changesets", "where", "branch='/main'", "--nototal").Output);

        string tree = Path.Combine(mFixture.Work, "changesets.tree");
        // brex writes the repository's branch explorer tree to a file instead of printing it.
        Assert.Equal(0, StandInFixture.Cm(wk, "brex", "tree", $"changesets@{mFixture.Server}", "--outputfile=" + tree).ExitCode);
        // The file is binary, so both sides are compared as hyphenated hex byte strings and the
        // branch name is looked for as UTF-16 bytes.
        Assert.Contains(BitConverter.ToString(Encoding.Unicode.GetBytes("/main/task2")),
            BitConverter.ToString(File.ReadAllBytes(tree)));

        // The workspace is configured as partial first, so the shelve below goes through the
        // partial commands.
        StandInFixture.Cm(wk, "partial", "configure", "+/");
        StandInFixture.Cm(wk, "partial", "update");
        // The relative path resolves against the workspace folder, because Cm sets the current
        // directory before it runs a command.
        StandInFixture.Cm(wk, "partial", "checkout", "Assets/Player.cs");
        File.WriteAllText(player, "class Player { int mana; }\n");
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "shelveset", "create", "-c=mana").ExitCode);
        // Undoing the checkout puts cs:1's content back, so the applied shelve below must be what
        // brings mana back.
        StandInFixture.Cm(wk, "partial", "undocheckout", "Assets/Player.cs");
        // sh:1 is the first shelve of this repository.
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "shelveset", "apply", "sh:1").ExitCode);
        Assert.Equal("class Player { int mana; }\n", File.ReadAllText(player));
    }

    [Fact]
    public void ChangesetsAreMovedAndDeletedByTheirGuids()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("csguids");
        string wk = wkInfo.ClientPath, player = StandInFixture.PathOf(wkInfo, "Player.cs");
        File.WriteAllText(player, "class Player { int health; }\n");
        StandInFixture.CheckIn(wkInfo, "health");
        // --format={guid} prints only the GUID of changeset 2, and Trim removes the trailing
        // newline.
        string guid = StandInFixture.Cm(wk, "find", "changesets", "where", "changesetid=2", "--format={guid}",
            "--nototal").Output.Trim();

        // The cs: spec takes the GUID in place of the number.
        Assert.Equal(0, StandInFixture.Cm(wk, "changeset", "move", "cs:" + guid, "br:/main/moved").ExitCode);
        Assert.Matches(@"2 +/main/moved .* health", StandInFixture.Cm(wk, "find", "changesets", "--nototal").Output);
        // The switch leaves the workspace on cs:2 so that the delete below removes the changeset
        // the workspace is on.
        Assert.Equal(0, StandInFixture.Cm(wk, "switch", "br:/main/moved").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "changeset", "delete", "cs:" + guid).ExitCode);
        // After the delete, the workspace must hold cs:1's content again.
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
    }

    [Fact]
    public void RevisionsAreFoundByTheirSpecs()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("revisions");
        string wk = wkInfo.ClientPath, player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        File.WriteAllText(player, "class Player { int health; }\n");
        // Removing Enemy.cs locally makes the check-in below record its deletion in cs:2.
        File.Delete(enemy);
        StandInFixture.CheckIn(wkInfo, "health");

        (int exitCode, string history) = StandInFixture.Cm(wk, "history", "serverpath:/Assets/Player.cs#br:/main");
        Assert.Equal(0, exitCode);
        // The history of the /main spec must list the health check-in, which appears as "C:"
        // followed by its comment.
        Assert.Contains("C:health", history);
        Assert.Equal(0, StandInFixture.Cm(wk, "revert", "Assets/Player.cs#cs:1").ExitCode);
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
        // undelete takes the revision from cs:1, where Enemy.cs still existed, and writes it to
        // the given local path.
        Assert.Equal(0, StandInFixture.Cm(wk, "undelete", "serverpath:/Assets/Enemy.cs#cs:1", enemy).ExitCode);
        Assert.Equal("class Enemy { }\n", File.ReadAllText(enemy));
    }

    [Fact]
    public void QueriesFindRevisionsAttributeValuesAndLinkedChangesetsAndSelectStoredColumns()
    {
        string wk = mFixture.NewWorkspace("queries").ClientPath;
        StandInFixture.Cm(wk, "attribute", "create", "status");
        // Setup steps whose exit codes are not checked: an attribute status with value ripe on
        // cs:1, and cs:1 linked to task 7 under the name task_.
        StandInFixture.Cm(wk, "attribute", "set", "att:status", "cs:1", "ripe");
        StandInFixture.Cm(wk, "linktask", "cs:1", "task_", "7");

        // type='txt' keeps file revisions and drops the Assets directory revision, which the next
        // two asserts check.
        string revisions = StandInFixture.Cm(wk, "find", "revisions", "where", "changeset=1", "and", "type='txt'",
            "--nototal").Output;
        Assert.Contains("Player.cs#br:/main#1", revisions);
        Assert.DoesNotContain("Assets#", revisions);
        // An attribute match is printed as its target, then "-- status -->" and the value.
        Assert.Contains("-- status --> ripe",
            StandInFixture.Cm(wk, "find", "attributes", "where", "value='ripe'", "--nototal").Output);
        // The linked changeset list must start with cs:1 of this test's repository.
        Assert.StartsWith("cs:1@rep:queries@", StandInFixture.Cm(wk, "linktask", "--changesetlist", "7", "task_").Output);

        (int exitCode, string rows) = StandInFixture.Cm(wk, "query",
            "SELECT changesetid, comment FROM changeset WHERE comment = 'two scripts'", "--nocolumnname",
            "--columnseparator=;");
        Assert.Equal(0, exitCode);
        Assert.Equal("1;two scripts", rows.Trim());
    }

    [Fact]
    public void AttributesAreRenamedUnsetAndDeletedAndTriggersEditedAndDeleted()
    {
        // server holds the whole --server= option, because the trigger commands name the server
        // directly.
        string wk = mFixture.NewWorkspace("attrs").ClientPath, server = $"--server={mFixture.Server}";

        StandInFixture.Cm(wk, "attribute", "create", "status");
        StandInFixture.Cm(wk, "attribute", "set", "att:status", "cs:1", "ripe");
        Assert.Equal(0, StandInFixture.Cm(wk, "attribute", "rename", "att:status", "state").ExitCode);
        // The spaces around state keep the match from hitting a longer word.
        Assert.Contains(" state ", StandInFixture.Cm(wk, "find", "attributetype", "--nototal").Output);
        // The value is unset before the type is deleted.
        Assert.Equal(0, StandInFixture.Cm(wk, "attribute", "unset", "att:state", "cs:1").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "attribute", "delete", "att:state").ExitCode);
        Assert.DoesNotContain("state", StandInFixture.Cm(wk, "find", "attributetype", "--nototal").Output);

        StandInFixture.Cm(wk, "trigger", "create", "after-checkin", "notify", "/bin/true", server);
        // Triggers are addressed by their type and position, so "1" is the one created above;
        // --name renames it.
        Assert.Equal(0, StandInFixture.Cm(wk, "trigger", "edit", "after-checkin", "1", "--name=announce", server).ExitCode);
        // The list must show position 1 with the new name and the unchanged script path.
        Assert.Matches(@"1 announce +/bin/true", StandInFixture.Cm(wk, "trigger", "list", server).Output);
        Assert.Equal(0, StandInFixture.Cm(wk, "trigger", "delete", "after-checkin", "1", server).ExitCode);
        Assert.DoesNotContain("announce", StandInFixture.Cm(wk, "trigger", "list", server).Output);
    }

    [Fact]
    public void TheFirstShelveIsDeletedAndAChangesetWithChildrenIsStillRefused()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("firstshelve");
        string wk = wkInfo.ClientPath, player = StandInFixture.PathOf(wkInfo, "Player.cs");
        File.WriteAllText(player, "class Player { int health; }\n");
        StandInFixture.CheckIn(wkInfo, "health");
        StandInFixture.Cm(wk, "checkout", player);
        File.WriteAllText(player, "class Player { int lives; }\n");
        // The shelve of the changed Player.cs becomes sh:1, the first shelve of this repository.
        StandInFixture.Cm(wk, "shelveset", "create", player, "-c=wip");

        Assert.Equal(0, StandInFixture.Cm(wk, "shelveset", "delete", "sh:1").ExitCode);
        // The deleted shelve's comment wip must not show up among the shelves anymore.
        Assert.DoesNotContain("wip", StandInFixture.Cm(wk, "find", "shelves", "--nototal").Output);
        // cs:1 still has the child cs:2 from the health check-in, so deleting it must still fail
        // even after the shelve is gone.
        Assert.Equal(1, StandInFixture.Cm(wk, "changeset", "delete", "cs:1").ExitCode);
    }

    [Fact]
    public void RefusalsOfTakenNamesAndOfABranchWithChangesetsPrintTheirKeys()
    {
        string wk = mFixture.NewWorkspace("refusals").ClientPath;
        StandInFixture.Cm(wk, "attribute", "create", "status");
        StandInFixture.Cm(wk, "label", "create", "lb:ripe", "cs:1");
        StandInFixture.Cm(wk, "label", "create", "lb:sweet", "cs:1");

        // NewWorkspace already created the repository refusals, so creating it again must print
        // the REP_ALREADY_EXISTS key.
        Assert.Contains("REP_ALREADY_EXISTS", StandInFixture.Cm(wk, "repository", "create", "refusals").Output);
        Assert.Contains("ATT_ALREADY_EXISTS", StandInFixture.Cm(wk, "attribute", "create", "status").Output);
        // Renaming sweet to ripe fails because ripe, created above, already names a label.
        Assert.Contains("MK_ALREADY_EXISTS", StandInFixture.Cm(wk, "label", "rename", "lb:sweet", "ripe").Output);
        // /main holds changesets, so it cannot be removed.
        Assert.Contains("CANT_REMOVE_BRANCH_WITH_CHANGESETS",
            StandInFixture.Cm(wk, "branch", "delete", "br:/main").Output);
    }

    [Fact]
    public void ANewServerCertificateIsRefusedWhileNoPromptIsRegistered()
    {
        // The hash string is only a value for the call; no prompt is registered, so the call must
        // answer Cancel.
        PlasticCertInfo cert = new PlasticCertInfo { Subject = "CN=orchard", CertHashString = "00AA" };

        Assert.Equal(CertOperationResult.Cancel, CertificateUi.AcceptServerCertificateForServer(cert));
    }

    [Fact]
    public void ABufferedStreamOverAnotherWritesAfterReadingAhead()
    {
        MemoryStream file = new MemoryStream(Encoding.ASCII.GetBytes("abcdefgh"));
        // Two buffered streams, each with a 16-byte buffer, are stacked over the 8-byte memory
        // stream.
        PlasticBufferedStream outer = PlasticBufferedStream.CreateForTesting(
            PlasticBufferedStream.CreateForTesting(file, 16), 16);

        // Reading one byte makes the buffers read ahead past it, while the logical position
        // becomes 1.
        Assert.Equal('a', outer.ReadByte());
        outer.Write(Encoding.ASCII.GetBytes("XY"), 0, 2);
        outer.Flush();

        // The write must land at the logical position: "XY" overwrites b and c at offsets 1 and 2,
        // giving "aXYdefgh", and not at the end of the read-ahead.
        Assert.Equal("aXYdefgh", Encoding.ASCII.GetString(file.ToArray()));
    }

    [Fact]
    public void AnEmptyHistoryAndVersionZeroMergeResultsLeaveTheNextMessageReadable()
    {
        MemoryStream stream = new MemoryStream();
        PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
        // An empty history array and a version-0 merge result come first, so any wrong byte count
        // in them shifts the third message.
        new HistoryBaseArrayResponseMessage { History = new HistoryBase[0] }.Serialize(writer);
        new MergeResultResponseMessage { Version = 0, MergeResult = new MergeResult() }.Serialize(writer);
        new MergeToResultResponseMessage { Version = 0,
            MergeToResult = new MergeToResult { MergeResult = new MergeResult(), CreatedChangesetId = 7 } }.Serialize(writer);
        writer.Flush();

        stream.Position = 0;
        PlasticBinaryReader reader = new PlasticBinaryReader(stream);
        // The messages are read back in the order they were written, each from where the previous
        // one stopped.
        new HistoryBaseArrayResponseMessage().Deserialize(reader);
        new MergeResultResponseMessage().Deserialize(reader);
        MergeToResultResponseMessage read = new MergeToResultResponseMessage();
        read.Deserialize(reader);

        // The third message's changeset id must come back as 7.
        Assert.Equal(7, read.MergeToResult.CreatedChangesetId);
        // Every written byte must have been consumed, with none left over and none read past the
        // end.
        Assert.Equal(stream.Length, stream.Position);
    }

    /// <summary>
    /// The shared fixture, giving access to the server address, the Work folder and new workspaces.
    /// </summary>
    readonly StandInFixture mFixture;
}
