/*
 * Tests of lock rules, code reviews and attributes through Plastic.API against the fixture's
 * server, each on a repository of its own that NewWorkspace creates with changeset 1 already
 * checked in. Checkouts, reviews and attribute values are set up first, then read back through the
 * listing and lookup calls. The class shares the collection's fixture instance.
 */
using System.Collections;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.Items.LockRules;
using PlasticGui.WorkspaceWindow.QueryViews;
using Xunit;

// The plug-in's lock, code review and attribute jobs against the stand-in server, each on a repository of its own.
[Collection("stand-in server")]
public class LocksReviewsAttributesTests
{
    public LocksReviewsAttributesTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void CheckoutOfFilesTheLockRuleMatchesLocksThemUntilUndoOrCheckin()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("locks");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        // A second workspace of the same repository, updated to its head, so it can try to check
        // out the same file.
        WorkspaceInfo other = mFixture.OtherWorkspace(wkInfo, "locks2");
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        string enemy = StandInFixture.PathOf(wkInfo, "Enemy.cs");

        // No lock rule exists yet, so Player.cs is not lockable; the dry run of adding a rule is
        // expected to succeed.
        Assert.False(CheckAddLockRule.IsFileLockable(repSpec, "/Assets/Player.cs"));
        Assert.Equal(CheckAddLockRule.DryRunResult.Success, CheckAddLockRule.TryExecuteDryRun(repSpec));
        // The "*.cs" rule matches both scripts, so the checkout locks both.
        Plastic.API.AddLockRule(repSpec, "*.cs", false);
        Plastic.API.Checkout(new[] { player, enemy }, CheckoutModifiers.ProcessSymlinks);

        Assert.Equal(new[] { "/Assets/Player.cs", "/Assets/Enemy.cs" }, Plastic.API.ListLocks(repSpec).Select(l => l.CmPath));
        Assert.All(Plastic.API.ListLocks(repSpec), l => Assert.Equal(LockInfo.LockStatus.Locked, l.Status));
        // Checking out the locked file from the other workspace is expected to be refused with the
        // key ITEMS_ALREADY_LOCKED.
        CmException refused = Assert.Throws<CmException>(() => Plastic.API.Checkout(
            new[] { StandInFixture.PathOf(other, "Player.cs") }, CheckoutModifiers.ProcessSymlinks));
        Assert.Equal("ITEMS_ALREADY_LOCKED", refused.KeyMessage);

        // Undoing the checkout of Enemy.cs releases only its lock.
        Plastic.API.UndoCheckout(wkInfo, new[] { enemy }, null);
        Assert.Equal(new[] { "/Assets/Player.cs" }, Plastic.API.ListLocks(repSpec).Select(l => l.CmPath));
        File.WriteAllText(player, "class Player { int health; }\n");
        // Checking in the edited Player.cs releases the last lock, leaving the list empty.
        StandInFixture.CheckIn(wkInfo, "health");
        Assert.Empty(Plastic.API.ListLocks(repSpec));
    }

    [Fact]
    public void ReviewsOfAChangesetAndABranchAreListedAndFoundById()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("reviews");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        // Changeset 1 is the fixture's initial checkin.
        ChangesetInfo first = Plastic.API.GetChangesetInfoFromId(wkInfo, 1);

        Plastic.API.CreateReview(repSpec, BuildReviewInfo.FromChangeset(first, repSpec.Server));
        BranchInfo main = Plastic.API.GetBranchInfo(repSpec, "/main");
        ReviewInfo ofBranch = Plastic.API.CreateReview(repSpec, BuildReviewInfo.FromBranch(main, repSpec.Server));

        IList reviews = Plastic.API.FindQuery(repSpec, QueryConstants.ReviewsQuery).Result[0];
        // Reviews are expected in creation order: the changeset review targets id 1 and the branch
        // review targets the branch's id.
        Assert.Equal(new[] { 1, main.Id }, reviews.Cast<ReviewInfo>().Select(r => r.TargetId));
        Assert.Equal(ObjectType.Branch, Plastic.API.GetReview(repSpec, ofBranch.Id).TargetType);
        // The owner is the user the fixture configured the client with.
        Assert.Equal("alice", ofBranch.Owner.Data);
        // No changeset 9 exists in this repository, so creating a review for it is expected to
        // throw.
        ChangesetInfo missing = new ChangesetInfo { RepId = first.RepId, ChangesetId = 9 };
        Assert.ThrowsAny<CmException>(() => Plastic.API.CreateReview(repSpec, BuildReviewInfo.FromChangeset(missing, repSpec.Server)));
    }

    [Fact]
    public void AttributesAreListedAndTheValuesSetOnABranchAreReadBack()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("attributes");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        BranchInfo main = Plastic.API.GetBranchInfo(repSpec, "/main");

        AttributeInfo status = Plastic.API.CreateAttribute(repSpec, "status", "where it stands");
        AttributeInfo reviewer = Plastic.API.CreateAttribute(repSpec, "reviewer", "who looks at it");
        Plastic.API.SetAttribute(repSpec, status.Id, main.Id, "open");
        Plastic.API.SetAttribute(repSpec, reviewer.Id, main.Id, "bob");
        // Setting status a second time replaces its value, so only "frozen" should be read back.
        Plastic.API.SetAttribute(repSpec, status.Id, main.Id, "frozen");

        Assert.Equal(new[] { "status", "reviewer" }, Plastic.API.FindAttributeTypes(repSpec).Cast<AttributeInfo>().Select(a => a.Name));
        Assert.Equal(reviewer.Id, Plastic.API.GetAttributeIdForRepository(repSpec, "reviewer"));
        // Sorting makes the check independent of the order in which realizations are returned.
        Assert.Equal(new[] { "reviewer=bob", "status=frozen" }, Plastic.API.GetAttributeRealizations(repSpec, main.Id)
            .Select(value => value.AttributeName + "=" + value.Value).OrderBy(text => text));
        string message;
        // The lookup is by attribute name; the out message is not checked.
        Assert.True(InputValidator.CheckAttributeExists(repSpec, "status", out message));
        Assert.False(InputValidator.CheckAttributeExists(repSpec, "priority", out message));
    }

    readonly StandInFixture mFixture;
}
