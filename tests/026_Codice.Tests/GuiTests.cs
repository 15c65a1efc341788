/*
 * Tests GUI-layer logic that runs without any window. Each test builds plain model objects, often
 * with the static helpers at the bottom, calls one view, filter or storage class, and checks the
 * rows, categories or values it produces. The waiter tests read their results straight after
 * Execute, so they expect both callbacks to have run by the time it returns. The new-version test
 * points notification storage at a temp file and sets it back to null in finally, so the change
 * does not outlive the test.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Diff;
using PlasticGui.Help.NewVersions;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.PendingChanges;
using Xunit;

public class GuiTests
{
    [Fact]
    public void WaiterRunsTheOperationAndHandsBackItsResult()
    {
        int result = 0;
        // seenException starts as a non-null value, so the null check proves the finish callback
        // ran and saw no error.
        Exception seenException = new Exception("not run");

        IThreadWaiter waiter = ThreadWaiter.GetWaiter();
        waiter.Execute(
            () => { result = 6 * 7; },
            () => { seenException = waiter.Exception; });

        // The result is read straight after Execute, which must already have run the operation and
        // the finish callback.
        Assert.Equal(42, result);
        Assert.Null(seenException);
    }

    [Fact]
    public void WaiterHandsBackTheOperationError()
    {
        // seenException starts as null here, so the type check fails unless the callback ran and
        // received the thrown exception.
        Exception seenException = null;

        IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
        waiter.Execute(
            () => { throw new InvalidOperationException("boom"); },
            () => { seenException = waiter.Exception; });

        Assert.IsType<InvalidOperationException>(seenException);
        Assert.Equal("boom", seenException.Message);
    }

    [Fact]
    public void RepositoriesFilterKeepsTheRowsThatMatch()
    {
        List<RepositoryInfo> repositories = new List<RepositoryInfo>
        {
            BuildRepository(1, "codice"),
            BuildRepository(2, "doom"),
            BuildRepository(3, "Docs"),
        };

        // "do" matches doom and also Docs, so the match ignores case. codice has no "do" and drops
        // out. The kept rows stay in their input order.
        IList<RepositoryInfo> filtered =
            RepositoriesTableDefinition.TableFilter.Filter("do", repositories);

        Assert.Equal(new[] { "doom", "Docs" }, GetNames(filtered));
    }

    [Fact]
    public void PendingChangesAreGroupedIntoCategoriesThatCountTheirCheckedChanges()
    {
        PendingChangesViewCheckedStateManager checkedState =
            new PendingChangesViewCheckedStateManager();
        // Only a.cs is marked to be checked.
        checkedState.SetChangesToCheck(new List<string> { "/wk/a.cs" });

        PendingChangesTree tree = new PendingChangesTree("/wk", new List<ChangeInfo>
        {
            BuildChange("/wk/a.cs", ChangeTypes.Changed),
            BuildChange("/wk/new.cs", ChangeTypes.Private),
            BuildChange("/wk/b.cs", ChangeTypes.Changed),
        }, checkedState);

        // The two Changed files form one category and the Private file forms another, and
        // categories[0] is the Changed one.
        List<IPendingChangesNode> categories = tree.GetNodes();

        Assert.Equal(2, categories.Count);
        Assert.Equal(new[] { "/wk/a.cs", "/wk/b.cs" }, GetPaths(categories[0]));
        Assert.Equal(new[] { "/wk/new.cs" }, GetPaths(categories[1]));
        // One of its two changes is checked, so the Changed category is partly checked. No Private
        // change is checked, so that category is not.
        Assert.True(((PendingChangeCategory)categories[0]).IsPartiallyChecked());
        Assert.False(((PendingChangeCategory)categories[1]).IsChecked());
    }

    [Fact]
    public void OrganizationNameThatHoldsTheCloudAliasIsKeptWhole()
    {
        // The name itself contains "cloud", and only the "@cloud" suffix may go.
        Assert.Equal("cloudcraft", CloudOrganizationName.GetFromCloudServer("cloudcraft@cloud"));
    }

    [Fact]
    public void TwoLabelsDiffLinkKeepsHyphenatedLabelNames()
    {
        // ".." separates the two label names, which contain hyphens themselves. Each name becomes
        // a lb:name@rep:repo@server spec.
        string[] specs = GetDiffPlasticLinkSpec.GetTwoSpecs(
            GetDiffPlasticLinkSpec.LinkType.Label,
            "plastic://srv:8087/repos/game/labels/rel-1..rel-2/diff");

        Assert.Equal(new[] { "lb:rel-1@rep:game@srv:8087", "lb:rel-2@rep:game@srv:8087" }, specs);
    }

    [Fact]
    public void NewVersionNoticeShownHoursAgoStaysHiddenForTheRestOfTheDay()
    {
        NewVersionNotificationStorage.SetConfigFileForTesting(Path.GetTempFileName());
        try
        {
            NewVersionNotificationControl control = NewVersionNotificationControl.CreateForManualUpgrade();
            control.SetNewVersion(new NewVersionResponse { Version = "11.0.16.8000" });
            // The version is expected at 9:00 and at 9:10, but not at 12:05 on the same day.
            DateTime shown = new DateTime(2024, 5, 6, 9, 0, 0);

            Assert.NotNull(control.GetNewVersionForManualUpgrade(null, shown));
            Assert.NotNull(control.GetNewVersionForManualUpgrade(null, shown.AddMinutes(10)));
            Assert.Null(control.GetNewVersionForManualUpgrade(null, shown.AddHours(3).AddMinutes(5)));
        }
        finally
        {
            NewVersionNotificationStorage.SetConfigFileForTesting(null);
        }
    }

    [Fact]
    public void MergedAndReplacedDiffsOfOneMergeAreFiledUnderTheirOwnCategories()
    {
        MergeCategory mergeCategory = new MergeCategory("cs:3@/main/task1");
        mergeCategory.AddDiff(null, BuildChangedDiff("/Assets/Player.cs"),
            new RevisionMerge { Type = MergeChangeType.Replaced });
        mergeCategory.AddDiff(null, BuildChangedDiff("/Assets/Enemy.cs"),
            new RevisionMerge { Type = MergeChangeType.Merged });

        // The two diffs have different merge types and give two child categories of one diff each,
        // with Merged listed before Changed.
        Assert.Equal(2, mergeCategory.Children.Count);
        Assert.Equal(ChangeCategoryType.Merged, mergeCategory.Children[0].Type);
        Assert.Equal(1, mergeCategory.Children[0].GetChildrenCount());
        Assert.Equal(ChangeCategoryType.Changed, mergeCategory.Children[1].Type);
        Assert.Equal(1, mergeCategory.Children[1].GetChildrenCount());
    }

    static ChangeInfo BuildChange(string path, ChangeTypes types)
    {
        ChangeInfo change = new ChangeInfo();
        change.Path = path;
        change.ChangeTypes = types;
        return change;
    }

    static Difference BuildChangedDiff(string path)
    {
        // Only the path differs between the diffs built here. Every diff has an empty RevisionInfo
        // and the Changed status.
        return new DiffChanged(new RevisionInfo(), 0, path, 1, Difference.DiffNodeStatus.Changed);
    }

    /// <summary>
    /// Keeps the order of GetCurrentChanges, so the assertions also check the order of the paths.
    /// </summary>
    static List<string> GetPaths(IPendingChangesNode category)
    {
        List<string> result = new List<string>();
        foreach (PendingChangeInfo change in category.GetCurrentChanges())
            result.Add(change.ChangeInfo.Path);
        return result;
    }

    static RepositoryInfo BuildRepository(uint id, string name)
    {
        // Each repository gets a new Guid and the same server, and the filter test looks only at
        // Name.
        return RepositoryInfo.CreateRepositoryInfoFromNetwork(
            new RepId(id), name, "srv:8087", Guid.NewGuid(), null);
    }

    static List<string> GetNames(IList<RepositoryInfo> repositories)
    {
        List<string> result = new List<string>();
        foreach (RepositoryInfo repository in repositories)
            result.Add(repository.Name);
        return result;
    }
}
