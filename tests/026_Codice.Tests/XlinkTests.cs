/*
 * Checks xlinks on three levels. The first test runs xlink commands through the console command
 * host in two workspaces of one repository. The second compares Xlink values with
 * XlinkChangedChecker, without any server call. The third reaches internal DeletedTreeRestorer
 * methods by reflection, to check that a deleted xlink is remembered by its GUID.
 */
using System;
using System.IO;
using System.Reflection;

using Codice.Client.BaseCommands.Merge.ApplyMergeOperations;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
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
        // The library repository only needs its changeset 1, which NewWorkspace creates.
        mFixture.NewWorkspace("orchard-library");
        string wk = mFixture.NewWorkspace("orchard-game").ClientPath;
        // The second workspace of the game repository is created but not updated until the loop
        // below.
        string other = Plastic.API.CreateWorkspace(
            Path.Combine(mFixture.Work, "orchard-game-2"), "orchard-game-2", "orchard-game@" + mFixture.Server).ClientPath;

        // Partial mode is set up first, because the xlink is checked in with partial checkin.
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "configure", "+/").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "update").ExitCode);
        // The xlink named Library points to the root "/" of cs:1 in the library repository.
        Assert.Equal(0, StandInFixture.Cm(wk, "xlink", "Library", "/", "cs:1@orchard-library@" + mFixture.Server).ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wk, "partial", "checkin", "-c=library").ExitCode);

        foreach (string workspace in new[] { wk, other })
        {
            Assert.Equal(0, StandInFixture.Cm(workspace, "update").ExitCode);
            // Each workspace must show the library's Player.cs under Library.
            Assert.Equal(
                "class Player { }\n", File.ReadAllText(Path.Combine(workspace, "Library", "Assets", "Player.cs")));
        }
    }

    [Fact]
    public void XlinksWithoutARepositorySpecAreEqualAndAnAddedOrDroppedSpecIsAChange()
    {
        Xlink plain = new Xlink { Name = "Library" };
        Xlink withSpec = new Xlink { Name = "Library", RepSpec = new RepositorySpec { Name = "orchard-library" } };

        // Two xlinks without a repository spec and with the same name count as unchanged.
        Assert.False(XlinkChangedChecker.IsChanged(plain, new Xlink { Name = "Library" }));
        Assert.True(XlinkChangedChecker.IsChanged(plain, withSpec));
        // A spec counts as a change in both directions, whether it is added or dropped.
        Assert.True(XlinkChangedChecker.IsChanged(withSpec, plain));
    }

    [Fact]
    public void XlinkDeletedByAMergeIsKnownAsDeletedByItsGuid()
    {
        mFixture.NewWorkspace("restore-library");
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("restore-game");
        Assert.Equal(0, StandInFixture.Cm(wkInfo.ClientPath, "partial", "configure", "+/").ExitCode);
        Assert.Equal(0, StandInFixture.Cm(wkInfo.ClientPath, "xlink", "Library", "/", "cs:1@restore-library@" + mFixture.Server).ExitCode);
        string library = Path.Combine(wkInfo.ClientPath, "Library");
        // The GUID is read from the xlink's node in the workspace tree.
        object guid = XlinkWorkspaceTreeNode.GetXlink(Plastic.API.GetWorkspaceTreeNode(library)).GUID;

        // As ApplyDirectoryConflicts records a delete it applies, then asks for it before it restores a moved item.
        object restorer = Internal(typeof(DeletedTreeRestorer), null, "Build", wkInfo,
            MountPointWithPath.BuildWorkspaceRootMountPoint(Plastic.API.GetRepositorySpec(wkInfo)),
            CmConnection.Get().GetWorkspaceTreeHandler());
        // The xlink's delete is recorded under its path and GUID.
        Internal(typeof(DeletedTreeRestorer), restorer, "AddAppliedDeletedItem", library, guid);

        // The restorer must now report that GUID as deleted before.
        Assert.True((bool)Internal(typeof(DeletedTreeRestorer), restorer, "IsPreviouslyDeletedItem", guid));
    }

    static object Internal(Type type, object target, string method, params object[] args)
    {
        // Only non-public methods are searched, so a public method or an unknown name makes
        // GetMethod return null and the call throw; target is null for the static Build.
        return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
    }

    readonly StandInFixture mFixture;
}
