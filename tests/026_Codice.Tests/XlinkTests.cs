using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui;
using Xunit;

// Xlinks run through the console command host, with their command lines as a user types them in the workspace folder.
[Collection("stand-in server")]
public class XlinkTests
{
    public XlinkTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void XlinkToAnotherRepositoryIsCheckedInAndUpdatedIntoTheWorkspaces()
    {
        mFixture.NewWorkspace("orchard-library");
        string wk = mFixture.NewWorkspace("orchard-game").ClientPath;
        string other = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "orchard-game-2"), "orchard-game-2", "orchard-game@" + mFixture.Server).ClientPath;

        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "configure", "+/").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "update").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "xlink", "Library", "/", "cs:1@orchard-library@" + mFixture.Server).ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "checkin", "-c=library").ExitCode);

        foreach (string workspace in new[] { wk, other })
        {
            Assert.Equal(0, StandInFixture.Cm(workspace, "update").ExitCode);
            Assert.Equal(
                "class Player { }\n", File.ReadAllText(Path.Combine(workspace, "Library", "Assets", "Player.cs")));
        }
    }

    [Fact]
    public void XlinksWithoutARepositorySpecAreEqualAndAnAddedOrDroppedSpecIsAChange()
    {
        Xlink plain = new Xlink { Name = "Library" };
        Xlink withSpec = new Xlink { Name = "Library", RepSpec = new RepositorySpec { Name = "orchard-library" } };

        Assert.False(XlinkChangedChecker.IsChanged(plain, new Xlink { Name = "Library" }));
        Assert.True(XlinkChangedChecker.IsChanged(plain, withSpec));
        Assert.True(XlinkChangedChecker.IsChanged(withSpec, plain));
    }

    readonly StandInFixture mFixture;
}
