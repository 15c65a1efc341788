/*
 * Runs end-to-end merge and shelve scenarios through Plastic.API against the server that
 * StandInFixture provides. xUnit shares that fixture across the collection and does not run the
 * collection's tests in parallel with each other. Each test gets its own workspace and builds
 * history by switching branches, writing files and checking in. It then merges or shelves and
 * checks the files on disk and the changesets. The tests expect a new workspace to hold
 * Assets/Player.cs and Assets/Enemy.cs at changeset 1. Calculate and Merge build a
 * MergeController, calculate, then process. Neither one checks in, so callers do that.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Merge;
using Xunit;

// The plug-in's merges into the workspace (from a branch, from a shelve) and its shelve, against the stand-in server.
[Collection("stand-in server")]
public class MergeAndShelveTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the fixture is the only state the tests
    /// share.
    /// </summary>
    public MergeAndShelveTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void MergeFromABranchBringsItsChangedAndAddedFilesAndIsCheckedInAsMerged()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("merge");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs"), "class Enemy { int speed; }\n");
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Boss.cs"), "class Boss { }\n");
        StandInFixture.CheckIn(wkInfo, "speed and boss");
        // Switching back to /main brings main's files back before the merge, so the task changes
        // can only arrive through it.
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);

        Merge(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"));
        // The merge only changes the workspace, so checking in records it on /main.
        long merged = StandInFixture.CheckIn(wkInfo, "merge task").LastCreatedChangesetId;

        Assert.Equal("class Enemy { int speed; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs")));
        Assert.Equal("class Boss { }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Boss.cs")));
        Assert.Equal(Plastic.API.GetBranchInfo(repSpec, "/main").Id, Plastic.API.GetChangesetInfoFromId(wkInfo, merged).BranchId);
        // After the check-in, the merge links task to main, so a new calculation reports that no
        // merge is needed.
        Assert.Equal(MergeResultStatus.MergeNotNeededAlreadyConnected,
            Calculate(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task")).MergeResult.ResultStatus);
    }

    [Fact]
    public void FileChangedOnBothSidesIsAConflictThatKeepingTheSourceResolves()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("conflict");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(enemy, "class Enemy { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);
        // Both branches now change Enemy.cs in different ways, which causes the conflict.
        File.WriteAllText(enemy, "sealed class Enemy { }\n");
        StandInFixture.CheckIn(wkInfo, "sealed");

        MergeController merge = Calculate(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"));
        // Single throws unless the merge has exactly one file conflict.
        FileConflict conflict = merge.MergeResult.ResultConflicts.FileConflicts.Cast<FileConflict>().Single();
        // KeepSource resolves the conflict with the task branch's content.
        merge.ProcessMerges(new List<string>(), MergeContributorType.KeepSource);
        long merged = StandInFixture.CheckIn(wkInfo, "keep speed").LastCreatedChangesetId;

        Assert.Equal("/Assets/Enemy.cs", conflict.Src.Path);
        Assert.Equal("class Enemy { int speed; }\n", File.ReadAllText(enemy));
        // The loaded revision of Enemy.cs belongs to the merge changeset, so the resolution was
        // checked in and is not just on disk.
        Assert.Equal(merged, Plastic.API.GetWorkspaceTreeNode(enemy).RevInfo.Changeset);
    }

    [Fact]
    public void UpdateMergeWithNothingToApplyStillMovesTheWorkspaceToTheSourceChangeset()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("updmerge");
        // A second workspace on the same repository checks in a new head, and wkInfo stays at
        // changeset 1.
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "updmerge2");
        File.WriteAllText(StandInFixture.PathOf(other, "Player.cs"), "class Player { int lives; }\n");
        long head = StandInFixture.CheckIn(other, "lives").LastCreatedChangesetId;

        MergeSource source = new MergeSource
        {
            repInfo = Plastic.API.GetRepositoryInfo(Plastic.API.GetRepositorySpec(wkInfo)),
            srcCsetId = head, dstCsetId = 1
        };
        // The MergeResult is empty, so there is nothing to apply, yet the workspace must still
        // move to srcCsetId.
        Plastic.API.PerformUpdateMerge(wkInfo, source, new MergeResult(), new PlasticNotifier());

        Assert.Equal(head, Plastic.API.GetLoadedChangeset(wkInfo));
    }

    [Fact]
    public void FileOfADirectoryAddedOnBothSidesGoesWithTheSourceDirectoryToItsFreePath()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("pathinuse");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string levels = StandInFixture.PathOf(wkInfo, "Levels");
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        Directory.CreateDirectory(levels);
        File.WriteAllText(Path.Combine(levels, "Level1.txt"), "level 1\n");
        StandInFixture.CheckIn(wkInfo, "level 1");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);
        // Main adds its own Levels directory, a different item at the same path as the one on
        // task.
        Directory.CreateDirectory(levels);
        File.WriteAllText(Path.Combine(levels, "Menu.txt"), "menu\n");
        StandInFixture.CheckIn(wkInfo, "menu");

        Merge(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"));

        // Searching recursively, exactly one Level1.txt must exist under Assets. It is outside
        // main's Levels, which keeps only Menu.txt, and it is under version control.
        string level1 = Assert.Single(Directory.GetFiles(
            Path.Combine(wkInfo.ClientPath, "Assets"), "Level1.txt", SearchOption.AllDirectories));
        Assert.Equal(new[] { "Menu.txt" }, Directory.GetFiles(levels).Select(Path.GetFileName));
        Assert.NotEqual(levels, Path.GetDirectoryName(level1));
        Assert.NotNull(Plastic.API.GetWorkspaceTreeNode(level1));
    }

    [Fact]
    public void BranchHistoryHoldsTheMergesIntoAndOutOfTheBranch()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("brhist");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs"), "class Enemy { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");
        BranchInfo main = Plastic.API.GetBranchInfo(repSpec, "/main");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, main, null, null, null, null);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(wkInfo, "lives");
        // Each check-in adds one changeset: 2 is "speed" on task, 3 is "lives" on main, 4 merges
        // task into main and 5 merges main into task.
        Merge(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"));
        StandInFixture.CheckIn(wkInfo, "merge task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main/task"), null, null, null, null);
        Merge(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main"));
        StandInFixture.CheckIn(wkInfo, "merge main");

        BranchHistory history = new BaseCommandsImpl().DescribeBranchHistory(
            Plastic.API.GetBranchInfo(repSpec, "/main/task"), Plastic.API.GetRepositoryInfo(repSpec));

        // The link 2>4 goes out of task and 4>5 comes into it, and both are expected in the
        // history.
        Assert.Equal(new[] { "2>4", "4>5" }, history.MergeLinks.Select(link => $"{link.SrcCsetId}>{link.DstCsetId}"));
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
    }

    [Fact]
    public void MergeFromABranchThatDoesNotExistIsRefused()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("nobranch");
        // This branch was never created. RepId points the lookup at the workspace's repository, so
        // the error must be BR_NOT_FOUND.
        BranchInfo gone = new BranchInfo("/main/gone")
        {
            RepId = Plastic.API.GetRepositoryInfo(Plastic.API.GetRepositorySpec(wkInfo)).Id
        };

        CmException error = Assert.Throws<CmException>(() => Calculate(wkInfo, gone));
        Assert.Equal("BR_NOT_FOUND", error.KeyMessage);
    }

    [Fact]
    public void IncomingChangesWithoutAMergeResultGetPastTheTriggerDecision()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("incomingnone");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        ApplyMerge applyMerge = BuildMerge.ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
            wkInfo, BuildMerge.ProgressForIncomingChanges(wkInfo), null);

        // The stand-in server then refuses the cloaked-rules probe; a real one lets the call return.
        System.Exception error = Record.Exception(() => applyMerge.ProcessIncomingChanges(
            new MergeSource { repInfo = Plastic.API.GetRepositoryInfo(repSpec), srcCsetId = 1, dstCsetId = 1 },
            null, null, new MountPointWithPath(MountPointId.WORKSPACE_ROOT, repSpec, "/"),
            new MergeSolvedFileConflicts(), null, new List<MergeConflict>(),
            new MergeResolutionOptions(null, MergeContributorType.MergeContributors, false, false)));

        // Only a NullReferenceException fails the test. Record.Exception gives null when nothing
        // is thrown.
        Assert.IsNotType<System.NullReferenceException>(error);
    }

    [Fact]
    public void ShelveKeepsTwoChangedFilesOffTheBranchUntilItIsApplied()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("shelve");
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        Plastic.API.Checkout(new[] { player, enemy });
        File.WriteAllText(player, "class Player { int lives; }\n");
        File.WriteAllText(enemy, "class Enemy { int speed; }\n");

        CheckinResult shelve = Plastic.API.ShelveChanges(new[] { player, enemy }, "wip");
        // Undoing returns both files to their loaded content, and Player.cs is read at once to
        // prove this before the shelve is applied.
        Plastic.API.UndoShelvedChanges(wkInfo, new[] { player, enemy });
        string undone = File.ReadAllText(player);
        ChangesetInfo shelveInfo = Plastic.API.GetChangesetInfoFromId(wkInfo, shelve.LastCreatedChangesetId);
        // The shelve is applied like a cherry pick of a changeset.
        Merge(wkInfo, shelveInfo, EnumMergeType.ChangesetCherryPick);

        // The shelve is reported as changeset -1, and GetChangesetInfoFromId with -1 returns it
        // with its comment "wip".
        Assert.Equal(-1, shelve.LastCreatedChangesetId);
        Assert.Equal("wip", shelveInfo.Comment);
        Assert.Equal("class Player { }\n", undone);
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(player));
        Assert.Equal("class Enemy { int speed; }\n", File.ReadAllText(enemy));
        // /main still ends at changeset 1, so neither the shelve nor its application was checked
        // in.
        Assert.Equal(1, Plastic.API.GetBranchInfo(Plastic.API.GetRepositorySpec(wkInfo), "/main").Changeset);
    }

    [Fact]
    public void ItemsViewSelectionOfAFileAndTheRootTellsTheWorkspaceIsNotEmpty()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("itemsroot");
        ExpandedTree tree = new ExpandedTree(wkInfo, null, null);
        // Reload fills the tree before nodes are read, and GetChild finds a child by its name.
        tree.Reload();
        ExpandedTreeNode root = tree.GetRootNode();
        ExpandedTreeNode player = tree.GetChild(tree.GetChild(root, "Assets"), "Player.cs");

        SelectedPathsGroupInfo info = tree.GetSelectedGroupInfo(new List<ExpandedTreeNode> { player, root });

        Assert.True(info.IsRootSelected);
        Assert.False(info.IsEmptyWorkspace);
    }

    [Fact]
    public void MergeFromAnotherBranchWhileOneIsInProgressStillChecksThePendingChanges()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("otherinprogress");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        // task2 has no changes and so has no merge in progress.
        BranchInfo task2 = Plastic.API.MkBranch(repSpec, "/main/task2", 1, "task2");
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(enemy, "class Enemy { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);
        File.WriteAllText(enemy, "sealed class Enemy { }\n");
        StandInFixture.CheckIn(wkInfo, "sealed");

        // No merge tool is set up for the conflict, so the merge from task stops and stays in progress.
        Assert.ThrowsAny<System.Exception>(() => Merge(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task")));

        // The merge from task is already in progress, so a new controller for the same source
        // skips the pending-changes check. A different source, task2, still needs it.
        Assert.False(new MergeController(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"), null,
            EnumMergeType.BranchLabelMerge, false, new PlasticNotifier(), null).IsPendingChangesInWorkspaceCheckNeeded());
        Assert.True(new MergeController(wkInfo, task2, null,
            EnumMergeType.BranchLabelMerge, false, new PlasticNotifier(), null).IsPendingChangesInWorkspaceCheckNeeded());
    }

    [Fact]
    public void MergeWhoseOnlyProtectionChangeIsOnAnItemNotLoadedIsStillCheckedInAsMerged()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("fsprotnotloaded");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task", 1, "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Enemy.cs"), "class Enemy { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);

        MergeController merge = Calculate(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task"));
        // Adds a protection change for item 9999 at a path the test never creates, so the item is
        // not loaded in the workspace.
        merge.MergeResult.ResultConflicts.FSProtectionsToApply.Add(new DiffChanged(
            new RevisionInfo { ItemId = 9999 }, 493, "/Assets/Tools/run.sh", 9998, Difference.DiffNodeStatus.Changed));
        merge.ProcessMerges(new List<string>(), MergeContributorType.Merge);
        StandInFixture.CheckIn(wkInfo, "merge task");

        // ProcessMerges had to get past that change, and the check-in still links task to main.
        Assert.Equal(MergeResultStatus.MergeNotNeededAlreadyConnected,
            Calculate(wkInfo, Plastic.API.GetBranchInfo(repSpec, "/main/task")).MergeResult.ResultStatus);
    }

    // As the merge view calculates a merge into the workspace from the object the user picked.
    static MergeController Calculate(
        WorkspaceInfo wkInfo, ObjectInfo source, EnumMergeType type = EnumMergeType.BranchLabelMerge)
    {
        // The returned controller holds the calculated MergeResult. Callers read it or call
        // ProcessMerges on the same instance after the calculation.
        MergeController result = new MergeController(wkInfo, source, null, type, false, new PlasticNotifier(), null);
        result.CalculateMerge(true, false, null);
        return result;
    }

    static void Merge(WorkspaceInfo wkInfo, ObjectInfo source, EnumMergeType type = EnumMergeType.BranchLabelMerge)
    {
        // An empty list is passed and contributors are merged. A conflict with no merge tool set
        // up makes this throw and leaves the merge in progress.
        Calculate(wkInfo, source, type).ProcessMerges(new List<string>(), MergeContributorType.Merge);
    }

    /// <summary>
    /// The fixture that provides the workspaces and the server for every test in the collection.
    /// </summary>
    readonly StandInFixture mFixture;
}
