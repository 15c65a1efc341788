/*
 * Each test drives pending-changes operations through the API and then checks workspace status,
 * file contents and locks. Most tests start from a workspace of their own made by the shared
 * fixture. Several tests first pass the status through LocalChangesApplier and then hand its
 * PendingChangesPaths and SkippedLocks to the undo or shelve call, in the same order the view
 * uses. Other tests cover parts the view relies on: filtering the pending changes tree, storing
 * open-with programs, converting saved queries, and hiding the incoming-changes progress. Two
 * nested stubs stand in for progress controls and GUI messages so that no dialog opens.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using Xunit;

// The pending changes view's undo, check-in and shelve of changes that are already controlled (checked out, added,
// moved, removed), against the stand-in server.
[Collection("stand-in server")]
public class PendingChangesTests
{
    /// <summary>
    /// The fixture instance is shared across the collection, so each test gives NewWorkspace a name
    /// no other test uses.
    /// </summary>
    public PendingChangesTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void FileRemovedWithTheDeleteIsListedAsDeleted()
    {
        // The new workspace already holds checked-in Player.cs and Enemy.cs, which later
        // assertions read back as "class Player { }" and "class Enemy { }".
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("removed");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");

        // With DeleteOnDisk the file also leaves the disk, so the status must report a controlled
        // delete and not a file that is simply missing.
        Plastic.API.DeleteControlled(enemy, DeleteModifiers.DeleteOnDisk | DeleteModifiers.CheckOutParent);

        // This is an equality test on ChangeTypes, so Deleted must be the only flag set on the
        // entry.
        Assert.Contains(StandInFixture.Status(wkInfo), change => change.Path == enemy && change.ChangeTypes == ChangeTypes.Deleted);
    }

    [Fact]
    public void UndoOfAMixedListLeavesNothingPendingAndReleasesTheLock()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("undomixed");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        string boss = StandInFixture.PathOf(wkInfo, "Boss.cs");
        string level = StandInFixture.PathOf(wkInfo, "Level.cs");
        string added = StandInFixture.PathOf(wkInfo, "Added.cs");
        // Boss.cs and Level.cs are checked in first so that each one can carry a different kind of
        // controlled change below.
        File.WriteAllText(boss, "class Boss { }\n");
        File.WriteAllText(level, "class Level { }\n");
        StandInFixture.CheckIn(wkInfo, "two more");
        // Under this rule, checking out Player.cs takes a lock, which is why exactly one lock is
        // listed before the undo.
        Plastic.API.AddLockRule(repSpec, "Player.cs", false);

        Plastic.API.Checkout(new[] { player }, CheckoutModifiers.ProcessSymlinks);
        File.WriteAllText(player, "class Player { int health; }\n");
        File.WriteAllText(added, "class Added { }\n");
        IList checkouts;
        Plastic.API.Add(new[] { added }, new AddOptions(), out checkouts);
        // The move and the delete act on disk, so the undo must bring both files back at their old
        // paths.
        Plastic.API.Move(enemy, StandInFixture.PathOf(wkInfo, "Foe.cs"), MoveModifiers.MoveOnDisk);
        Plastic.API.DeleteControlled(boss, DeleteModifiers.DeleteOnDisk | DeleteModifiers.CheckOutParent);
        // Level.cs is edited without a checkout, which gives a fifth kind of pending change beside
        // the checked-out edit, the add, the move and the delete.
        File.WriteAllText(level, "class Level { int size; }\n");
        Assert.Equal(5, StandInFixture.Status(wkInfo).Count);
        Assert.Single(Plastic.API.ListLocks(repSpec));

        // As the pending changes view undoes.
        LocalChangesApplierResult result = LocalChangesApplier.ApplyLocalChanges(
            wkInfo, StandInFixture.Status(wkInfo), LocalChangesApplier.Operation.UndoCheckout);
        // ApplyLocalChanges turns the status list into the paths to undo and the locks to skip,
        // and the undo takes both, as the view does.
        Plastic.API.UndoCheckout(wkInfo, result.PendingChangesPaths, result.SkippedLocks, false, false);

        // Undoing the add leaves Added.cs on disk but out of version control, so it is the only
        // entry left, now as a private file.
        Assert.Equal(new[] { added }, StandInFixture.Status(wkInfo).Select(change => change.Path));
        Assert.Equal(ChangeTypes.Private, StandInFixture.Status(wkInfo).Single().ChangeTypes);
        // Each changed, moved or deleted file is back to its checked-in text.
        Assert.Equal("class Player { }\n", File.ReadAllText(player));
        Assert.Equal("class Enemy { }\n", File.ReadAllText(enemy));
        Assert.Equal("class Boss { }\n", File.ReadAllText(boss));
        Assert.Equal("class Level { }\n", File.ReadAllText(level));
        // Undoing the checkout of Player.cs also released the lock taken by the rule.
        Assert.Empty(Plastic.API.ListLocks(repSpec));
    }

    [Fact]
    public void UndoOfThePendingPathsBeforeGoingBackUndoesARemovedFileAndKeepsAnotherWorkspacesLock()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("undopaths");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");
        Plastic.API.AddLockRule(repSpec, "Player.cs", false);
        // A second workspace on the same repository takes the lock on Player.cs through its own
        // checkout.
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "undopaths2");
        Plastic.API.Checkout(new[] { StandInFixture.PathOf(other, "Player.cs") }, CheckoutModifiers.ProcessSymlinks);
        // Player.cs is edited here without a checkout, so it is pending only as a local change.
        File.WriteAllText(player, "class Player { int health; }\n");
        Plastic.API.DeleteControlled(enemy, DeleteModifiers.DeleteOnDisk | DeleteModifiers.CheckOutParent);

        // As going back to a changeset undoes the paths of every pending change first.
        new RevertToChangesetOperation.UndoCheckout().UndoPaths(
            StandInFixture.Status(wkInfo).Select(change => change.Path).ToList(), new PlasticNotifier());

        // UndoPaths restored the removed Enemy.cs but left the edit of Player.cs pending.
        Assert.Equal(new[] { player }, StandInFixture.Status(wkInfo).Select(change => change.Path));
        Assert.Equal("class Enemy { }\n", File.ReadAllText(enemy));
        // The lock still belongs to the other workspace, whose name starts the lock's WkName
        // before a colon.
        Assert.StartsWith("undopaths2:", Plastic.API.ListLocks(repSpec).Single().WkName);
    }

    [Fact]
    public void IncomingChangesAskedForFromTheCheckinHideTheirProgressWhenTheBranchCannotBeRead()
    {
        RepositoryInfo repInfo = Plastic.API.CreateRepository(mFixture.Server, "removedrep");
        WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "removedrep"), "removedrep", $"removedrep@{mFixture.Server}");
        // The repository is removed after the workspace is made, so the workspace points at a
        // branch that can no longer be read.
        Plastic.API.RemoveRepository(repInfo);
        Progress progress = new Progress();
        // The silent Messages stub is in place only for this call and is cleared in finally so it
        // doesn't carry over into other tests.
        GuiMessage.Initialize(new Messages());
        try
        {
            ShowIncomingChanges.FromCheckin(wkInfo, null, progress);
        }
        finally
        {
            GuiMessage.Initialize(null);
        }

        // Shown ends false when ShowProgress never ran or HideProgress ran after it, so the
        // progress is not left on screen after the failure.
        Assert.False(progress.Shown);
    }

    [Fact]
    public void CheckinOfAnAddedAndAnEditedFileHoldsBoth()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("addedit");
        string added = StandInFixture.PathOf(wkInfo, "Added.cs");
        File.WriteAllText(added, "class Added { }\n");
        IList checkouts;
        Plastic.API.Add(new[] { added }, new AddOptions(), out checkouts);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "class Player { int health; }\n");

        // The check-in covers both the added file and Player.cs, which was edited without a
        // checkout.
        long changeset = StandInFixture.CheckIn(wkInfo, "added and edited").LastCreatedChangesetId;

        Assert.Empty(StandInFixture.Status(wkInfo));
        // The added file and the edited file both carry the single new changeset.
        Assert.Equal(changeset, Plastic.API.GetWorkspaceTreeNode(added).RevInfo.Changeset);
        Assert.Equal(changeset, Plastic.API.GetWorkspaceTreeNode(StandInFixture.PathOf(wkInfo, "Player.cs")).RevInfo.Changeset);
    }

    [Fact]
    public void ShelveOfACheckedOutEditHoldsIt()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("shelveco");
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        Plastic.API.Checkout(new[] { player });
        File.WriteAllText(player, "class Player { int health; }\n");

        // As the pending changes view shelves.
        List<string> paths = LocalChangesApplier.ApplyLocalChanges(
            wkInfo, StandInFixture.Status(wkInfo), LocalChangesApplier.Operation.Checkin).PendingChangesPaths;
        CheckinResult shelve = Plastic.API.ShelveChanges(paths.ToArray(), "wip");

        // The shelve holds only Player.cs, given as a repository path under /Assets.
        Assert.Equal(new[] { "/Assets/Player.cs" }, Plastic.API.GetChangesetDifferences(
            Plastic.API.GetRepositorySpec(wkInfo), Plastic.API.GetChangesetInfoFromId(wkInfo, shelve.LastCreatedChangesetId))
            .Select(diff => diff.Diff.Path));
    }

    [Fact]
    public void FilteredChangelistGivesTheCategoryItShowsFirstPositionZero()
    {
        // There is one changelist with a changed file and a private file, and GetNodes()[0] is
        // that changelist's node.
        ChangeList changeList = new ChangeList(new ChangeListInfo { Name = "Default" });
        changeList.Changes.Add(new ChangeInfo { Path = "/wk/Player.cs", ChangeTypes = ChangeTypes.Changed });
        changeList.Changes.Add(new ChangeInfo { Path = "/wk/Enemy.cs", ChangeTypes = ChangeTypes.Private });
        ITreeViewNode changelist = (ITreeViewNode)new PendingChangesTree(
            "/wk", new List<ChangeList> { changeList }, new PendingChangesViewCheckedStateManager()).GetNodes()[0];

        ((IPendingChangesNode)changelist).ApplyFilter(new Filter("Enemy"),
            new List<string> { PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn) });

        // After the filter, the first visible child must report position 0, so GetChild and
        // GetChildPosition agree over the filtered children.
        Assert.Equal(0, changelist.GetChildPosition(changelist.GetChild(0)));
    }

    [Fact]
    public void OpenWithProgramSavedWithoutArgumentsIsReadBack()
    {
        // The program is saved with empty arguments, which reading back must not treat as a reason
        // to drop the entry.
        OpenWithDataStore.Save(new List<OpenWithProgram>
        {
            new OpenWithProgram { Header = "Editor", Path = "/usr/bin/gedit", Arguments = string.Empty },
        });

        Assert.Equal(new[] { "/usr/bin/gedit" }, OpenWithDataStore.GetOpenWithOptions().Select(program => program.Path));
    }

    [Fact]
    public void QueriesStoredInTheOldSharedLayoutAreKeptByItsConversion()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("oldqueries");
        // In this layout each entry is a "key=query" line, possibly followed by more query lines,
        // and ends with a "#" line.
        File.WriteAllText(Path.Combine(UserConfigFolder.GetFolder(), "queries.conf"),
            "Codice.CM.Client.Gui.BranchViewInfo=find branch where owner = 'me'\n#\n" +
            "Codice.CM.Client.Gui.ChangesetViewInfo=find changeset where date > '1/1/2024'\nfind changeset\n#\n");
        // Reset drops the cached storer so the next Get reads and converts the file just written.
        ViewQueryStorer.Reset();

        // The query on an entry's key line becomes that view's default query.
        Assert.Equal("find branch where owner = 'me'",
            ViewQueryStorer.Get(wkInfo).GetDefaultQuery(ViewType.BranchesView));
        // Both changeset queries are kept, in the order the file lists them.
        Assert.Equal(new[] { "find changeset where date > '1/1/2024'", "find changeset" },
            ViewQueryStorer.Get(wkInfo).GetQueriesOrderedByDate(ViewType.ChangesetsView));
        // The second Reset keeps these queries out of later tests.
        ViewQueryStorer.Reset();
    }

    /// <summary>
    /// Records only whether progress is showing; notifications, errors, warnings and successes are
    /// ignored.
    /// </summary>
    class Progress : IProgressControls
    {
        public bool Shown;

        public void ShowProgress(string message) { Shown = true; }
        public void HideProgress() { Shown = false; }
        public void ShowNotification(string message) { }
        public void ShowError(string message) { }
        public void ShowWarning(string message) { }
        public void ShowSuccess(string message) { }
    }

    /// <summary>
    /// Every question is answered with false or Cancel, so no code path goes on as if a user had
    /// confirmed.
    /// </summary>
    class Messages : GuiMessage.IGuiMessage
    {
        public void ShowMessage(string title, string message, GuiMessage.GuiMessageType messageType) { }
        public void ShowError(string message) { }
        public void ShowError(string title, string message) { }
        public void ShowWarning(string message) { }
        public void ShowWarning(string title, string message) { }
        public bool ShowQuestion(string title, string message, string positiveButtonText) { return false; }
        public GuiMessage.GuiMessageResponseButton ShowQuestion(string title, string message,
            string positiveButtonText, string cancelButtonText, string negativeButtonText)
        { return GuiMessage.GuiMessageResponseButton.Cancel; }
        public GuiMessage.GuiMessageResponseButton ShowQuestionWithCheckBox(string title, string message,
            string positiveButtonText, string cancelButtonText, string negativeButtonText,
            MultiLinkLabelData checkBoxData, out bool bIsCheckBoxChecked)
        { bIsCheckBoxChecked = false; return GuiMessage.GuiMessageResponseButton.Cancel; }
        public bool ShowYesNoQuestion(string title, string message) { return false; }
        public bool ShowYesNoMessage(string title, string message, GuiMessage.GuiMessageType messageType) { return false; }
    }

    readonly StandInFixture mFixture;
}
