/*
 * Tests of the history, diff, annotate and find-query calls of Plastic.API, run against the server
 * that the shared StandInFixture starts. Each test makes its own repository through NewWorkspace,
 * which checks in Player.cs and Enemy.cs with the comment "two scripts" as changeset 1, so later
 * checkins here become changeset 2. Expected ids, comments and file contents all count from that
 * first checkin. The Collection attribute puts the class in the collection that shares one fixture
 * instance, and xUnit does not run tests of one collection in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui;
using Xunit;

// The plug-in's history, diff, annotate and find jobs against the stand-in server, each on a repository of its own.
[Collection("stand-in server")]
public class HistoryAndQueryTests
{
    /// <summary>
    /// xUnit injects the collection's single fixture; every test uses it to create its own
    /// workspace and repository.
    /// </summary>
    public HistoryAndQueryTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void HistoryHoldsTheRevisionsMovesAndRemovalsOfAFile()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("hist");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        // Item ids are read before the move and delete, because afterwards neither old path
        // resolves in the workspace, while history is fetched by item id.
        long playerId = Plastic.API.GetWorkspaceTreeNode(player).RevInfo.ItemId;
        long enemyId = Plastic.API.GetWorkspaceTreeNode(StandInFixture.PathOf(wkInfo, "Enemy.cs")).RevInfo.ItemId;
        File.WriteAllText(player, "class Player { int lives; }\n");
        StandInFixture.CheckIn(wkInfo, "lives");
        File.Move(player, StandInFixture.PathOf(wkInfo, "Hero.cs"));
        File.Delete(StandInFixture.PathOf(wkInfo, "Enemy.cs"));
        // One checkin records both the move and the removal, so both realizations expect the
        // comment "hero alone".
        StandInFixture.CheckIn(wkInfo, "hero alone");

        List<RepObjectInfo> history = Plastic.API.GetHistory(repSpec, playerId);
        List<RepObjectInfo> enemyHistory = Plastic.API.GetHistory(repSpec, enemyId);

        // Only HistoryRevision entries are content revisions, oldest first: the fixture's "two
        // scripts" and then "lives". The move adds no revision.
        Assert.Equal(new[] { "two scripts", "lives" }, history.OfType<HistoryRevision>().Select(rev => rev.Comment));
        // The move is expected as the last history entry, after the revisions.
        MoveRealizationInfo move = (MoveRealizationInfo)history.Last();
        Assert.Equal(new[] { "/Assets/Player.cs", "/Assets/Hero.cs", "hero alone" }, new[] { move.SrcCmPath, move.DstCmPath, move.Comment });
        RemovedRealizationInfo removed = (RemovedRealizationInfo)enemyHistory.Last();
        Assert.Equal(new[] { "/Assets/Enemy.cs", "hero alone" }, new[] { removed.CmPath, removed.Comment });
        // Enemy.cs keeps only its creation revision; its deletion shows up as a
        // RemovedRealizationInfo rather than a revision.
        Assert.Single(enemyHistory.OfType<HistoryRevision>());
    }

    [Fact]
    public void DiffOfTwoRevisionsFromTheHistoryDownloadsBoth()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("revdiff");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        // Both files are edited in one checkin, so each has two revisions: the fixture's empty
        // class and the version with the speed field.
        foreach (string name in new[] { "Player", "Enemy" })
            File.WriteAllText(StandInFixture.PathOf(wkInfo, name + ".cs"), "class " + name + " { int speed; }\n");
        StandInFixture.CheckIn(wkInfo, "speed");

        foreach (string name in new[] { "Player", "Enemy" })
        {
            string path = StandInFixture.PathOf(wkInfo, name + ".cs");
            List<HistoryRevision> revisions = Plastic.API.GetHistory(
                repSpec, Plastic.API.GetWorkspaceTreeNode(path).RevInfo.ItemId).OfType<HistoryRevision>().ToList();

            // revisions[0] (the older) becomes the left side and revisions[1] the right; the call
            // downloads both to local files, which Left.file and Right.file name.
            DiffInfo diff = Plastic.API.GetDiffInfo(
                RevisionSpecResolver.GetRevSpecBasedOnId(repSpec, revisions[0].Id),
                RevisionSpecResolver.GetRevSpecBasedOnId(repSpec, revisions[1].Id),
                "cs:1", "cs:2", path, path, ".cs", wkInfo);

            // The left file holds the content NewWorkspace wrote.
            Assert.Equal("class " + name + " { }\n", File.ReadAllText(diff.Left.file));
            Assert.Equal("class " + name + " { int speed; }\n", File.ReadAllText(diff.Right.file));
        }
    }

    [Fact]
    public void ChangesetDifferencesListWhatItChangedAddedAndDeleted()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("csdiff");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "class Player { int lives; }\n");
        File.Delete(StandInFixture.PathOf(wkInfo, "Enemy.cs"));
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Boss.cs"), "class Boss { }\n");
        // One changeset that edits Player.cs, deletes Enemy.cs and adds Boss.cs, so each diff
        // status appears once.
        long changeset = StandInFixture.CheckIn(wkInfo, "boss").LastCreatedChangesetId;

        List<ClientDiff> diffs = Plastic.API.GetChangesetDifferences(
            repSpec, Plastic.API.GetChangesetInfoFromId(wkInfo, changeset));

        // Sorting the "path status" strings makes the check independent of the order the server
        // returns the diffs in.
        Assert.Equal(
            new[] { "/Assets/Boss.cs Added", "/Assets/Enemy.cs Deleted", "/Assets/Player.cs Changed" },
            diffs.Select(diff => diff.Diff.Path + " " + diff.Diff.Status).OrderBy(text => text));
        ClientDiff changed = diffs.Single(diff => diff.Diff.Status == Difference.DiffNodeStatus.Changed);
        // The workspace overload builds the diff from the mount and the difference entry of the
        // changeset listing; its left side is the earlier content of Player.cs.
        DiffInfo diffInfo = Plastic.API.GetDiffInfo(wkInfo, changed.Mount.Mount, changed.Diff);
        Assert.Equal("class Player { }\n", File.ReadAllText(diffInfo.Left.file));
        // Changeset 0 is expected to yield an empty list rather than throw.
        Assert.Empty(Plastic.API.GetChangesetDifferences(repSpec, Plastic.API.GetChangesetInfoFromId(wkInfo, 0)));
    }

    [Fact]
    public void AnnotationsGiveEachLineTheChangesetThatWroteIt()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("annotate");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        // The first line is unchanged from the fixture's content and the second is new, so
        // annotation should attribute them to changesets 1 and 2.
        File.WriteAllText(player, "class Player { }\n// lives\n");
        StandInFixture.CheckIn(wkInfo, "lives");

        // The comparison method and encoding come from the PlasticGuiConfig configuration.
        List<AnnotatedLine> lines = Plastic.API.GetAnnotations(
            repSpec, Plastic.API.GetWorkspaceTreeNode(player).RevInfo, ".cs", player,
            PlasticGuiConfig.Get().Configuration.ComparisonMethod, PlasticGuiConfig.Get().Configuration.Encoding);

        // TrimEnd drops the line ending that each annotated line's content keeps.
        Assert.Equal(new[] { "class Player { }", "// lives" }, lines.Select(line => line.AnnotateInfo.Content.TrimEnd()));
        Assert.Equal(new long[] { 1, 2 }, lines.Select(line => line.AnnotateInfo.Rev.Changeset));
    }

    [Fact]
    public void FindQueriesSelectChangesetsBranchesAndLabels()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("findq");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        File.WriteAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "class Player { int lives; }\n");
        StandInFixture.CheckIn(wkInfo, "lives");
        // Branches and labels point at changesets 1 and 2; 2 is the "lives" checkin.
        Plastic.API.MkBranch(repSpec, "/main/task1", 1, "one");
        Plastic.API.MkBranch(repSpec, "/main/task2", 2, "two");
        Plastic.API.MkLabel(repSpec, "v1", 1, "first");
        Plastic.API.MkLabel(repSpec, "v2", 2, "second");

        // "changesetid > 0" filters out changeset 0, and the descending order gives 2 then 1.
        QueryResult changesets = Plastic.API.FindQuery(wkInfo, "find changeset where branch = '/main' and changesetid > 0 order by changesetid desc");
        QueryResult branches = Plastic.API.FindQuery(wkInfo, "find branch where name like 'task%'");
        // Both labels are expected: v2 through changeset = 2 and v1 through its name.
        QueryResult labels = Plastic.API.FindQuery(wkInfo, "find label where changeset = 2 or name = 'v1'");

        // Result[0] holds the matching rows as objects of the queried type.
        Assert.Equal(new long[] { 2, 1 }, changesets.Result[0].Cast<ChangesetInfo>().Select(cset => cset.ChangesetId));
        Assert.Equal(new[] { "/main/task1", "/main/task2" }, branches.Result[0].Cast<BranchInfo>().Select(br => br.Name));
        Assert.Equal(new[] { "v1", "v2" }, labels.Result[0].Cast<MarkerInfo>().Select(label => label.Name));
        // A query ending in a bare operator is expected to fail with CmException.
        Assert.Throws<CmException>(() => Plastic.API.FindQuery(wkInfo, "find changesets where branch ="));
    }

    readonly StandInFixture mFixture;
}
