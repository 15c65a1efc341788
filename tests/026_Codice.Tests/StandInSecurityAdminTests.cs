using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using CodiceServer;
using PlasticGui;
using Xunit;

// The security, user, administration and archive console commands, as a user types them, against the stand-in server.
[Collection("stand-in server")]
public class StandInSecurityAdminTests
{
    public StandInSecurityAdminTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void AclsAndOwnersAreSetOnBranchesRepositoryAndPathsAndReadBack()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("acls");
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        // Two branches are created through the API so that ACLs can be set on them.
        Plastic.API.MkBranch(repSpec, "/main/task1", 1, "task1");
        Plastic.API.MkBranch(repSpec, "/main/task2", 1, "task2");
        string dir = wkInfo.ClientPath;

        // One acl call may name several objects, and the same grant applies to each of them.
        Assert.Equal(0, Cm(dir, "acl", "--user=alice", "-allowed=+read,+ci", "br:/main/task1", "br:/main/task2"));
        Assert.Equal(0, Cm(dir, "acl", "--user=alice", "-denied=+rmrepository", "rep:acls"));
        // task2 then inherits the repository's ACL, including the denied rmrepository entry.
        Assert.Equal(0, Cm(dir, "acl", "-inherit=rep:acls", "br:/main/task2"));
        // A path ACL is limited to the branches named by --branches.
        Assert.Equal(0, Cm(dir, "acl", "--user=alice", "-allowed=+view", "path:/Assets", "--branches=/main/task1"));
        // An unknown user is refused with exit code 1.
        Assert.Equal(1, Cm(dir, "acl", "--user=carol", "-allowed=+read", "br:/main/task1"));
        // The extended ACL is captured before the cut so that the state with and without
        // inheritance can be compared afterward.
        string inherited = StandInFixture.Cm(dir, "showacl", "--extended", "br:/main/task2").Output;
        Assert.Equal(0, Cm(dir, "acl", "--user=alice", "-cut", "br:/main/task2"));
        string cut = StandInFixture.Cm(dir, "showacl", "--extended", "br:/main/task2").Output;
        // setowner can take a branch and a repository together in one call.
        Assert.Equal(0, Cm(dir, "setowner", "--user=all", "br:/main/task1", "rep:acls"));

        Assert.Contains("    Granted: read, ci\n", inherited);
        // Before the cut, the inherited entry is listed under its source, the repository spec with
        // its repserver.
        Assert.Contains($"(rep:acls@repserver:{mFixture.Server})\n  alice\n    Denied: rmrepository", inherited);
        Assert.Contains("  alice\n    Denied: rmrepository", cut);
        // After the cut, the denied entry is still there but is no longer shown as inherited from
        // the repository.
        Assert.DoesNotContain("(rep:acls", cut);
        Assert.Matches(@"alice\s+view\s+Yes", StandInFixture.Cm(dir, "showacl", "path:/Assets").Output);
        // Only task1 changed owner to all; /main and task2 keep the fixture's user.
        Assert.Equal("/main alice\n/main/task1 all\n/main/task2 alice\n",
            StandInFixture.Cm(dir, "find", "branch", "--format={name} {owner}", "--nototal").Output);
    }

    [Fact]
    public void ShowAclHeadsWithTheObjectsOwnAclWhenItInheritsAndIsOwnedByAnother()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("aclhead");
        Plastic.API.MkBranch(Plastic.API.GetRepositorySpec(wkInfo), "/main/task1", 1, "task1");
        string dir = wkInfo.ClientPath;
        Assert.Equal(0, Cm(dir, "acl", "--user=alice", "-denied=+rmrepository", "rep:aclhead"));
        Assert.Equal(0, Cm(dir, "acl", "-inherit=rep:aclhead", "br:/main/task1"));
        Assert.Equal(0, Cm(dir, "setowner", "--user=all", "br:/main/task1"));

        // The extended listing names the branch's own ACL by its number; the regex captures those
        // digits.
        string own = Regex.Match(StandInFixture.Cm(dir, "showacl", "--extended", "br:/main/task1").Output,
            @"ACL: (\d+) \(br:/main/task1@").Groups[1].Value;
        // The plain listing must start with the branch's own ACL number, even though the branch
        // inherits and is owned by all.
        Assert.StartsWith($"ACL: {own}\n", StandInFixture.Cm(dir, "showacl", "br:/main/task1").Output);
    }

    [Fact]
    public void UsersAreListedAndTheLicenceCallsStayRefused()
    {
        string dir = mFixture.Work;

        Assert.Equal("alice User\n", StandInFixture.Cm(dir, "listusers", mFixture.Server).Output);
        // The filter LI matches the user name whatever the case, and -u prints names only.
        Assert.Equal("alice\n", StandInFixture.Cm(dir, "listusers", mFixture.Server, "-u", "--filter=LI").Output);
        // A filter that matches nobody prints nothing and still exits 0.
        Assert.Equal((0, ""), StandInFixture.Cm(dir, "listusers", mFixture.Server, "-u", "--filter=bob"));
        Assert.Equal((0, ""), StandInFixture.Cm(dir, "listusers", mFixture.Server, "-g"));
        // Unlike the empty user and group listings, a named group is refused with exit code 1.
        Assert.Equal(1, Cm(dir, "listusers", mFixture.Server, "--group=devs"));
        // Activating and deactivating users are refused on this server, while licenseinfo exits 0
        // with no output.
        Assert.Equal(1, Cm(dir, "activateuser", "alice"));
        Assert.Equal(1, Cm(dir, "deactivateuser", "alice"));
        Assert.Equal((0, ""), StandInFixture.Cm(dir, "licenseinfo"));
    }

    [Fact]
    public void ActivateUserLooksTheUserUpOnTheServerGiven()
    {
        // Bob's server runs as a program of its own, beside the fixture's; -wks keeps the fixture's the default one.
        using (Process other = Process.Start(new ProcessStartInfo(
            "mono", $"\"{typeof(StandInServer).Assembly.Location}\" bob b0b")
            { RedirectStandardOutput = true, UseShellExecute = false }))
        {
            try
            {
                // The second server writes its address as its first line of output.
                string server = other.StandardOutput.ReadLine();
                // A temporary profile with the second server's credentials lets the client sign in
                // there.
                CmConnection.Get().GetProfileManager().SaveTemporaryProfile(ProfileManager.CreateProfile(
                    server, SEIDWorkingMode.UPWorkingMode,
                    UserInfo.GetSecurityConfigStr(SEIDWorkingMode.UPWorkingMode, "bob", "b0b")));

                string output = StandInFixture.Cm(
                    mFixture.Work, "activateuser", "bob", "--server=" + server, "-wks=" + mFixture.Server).Output;

                // Only the absence of the localized "user does not exist" message for bob is
                // checked.
                Assert.DoesNotContain(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UserDoesntExists, "bob"), output);
            }
            finally
            {
                // Killing the process keeps the second server from running on after the test.
                other.Kill();
            }
        }
    }

    [Fact]
    public void ChangedPasswordSignsInAndTheOldOneIsRefused()
    {
        // ChangePassword replaces standard input, so the original reader is put back at the end.
        TextReader stdin = Console.In;
        try
        {
            // A wrong old password is refused with exit code 1.
            Assert.Equal(1, ChangePassword("wrong", "n3w"));
            Assert.Equal(0, ChangePassword("s3cret", "n3w"));

            // The new password must sign in without throwing, and the old one must throw
            // CmInvalidPasswordException.
            Plastic.API.CheckCredentials(mFixture.Server, SEIDWorkingMode.UPWorkingMode, "alice", "n3w");
            Assert.Throws<CmInvalidPasswordException>(() =>
                Plastic.API.CheckCredentials(mFixture.Server, SEIDWorkingMode.UPWorkingMode, "alice", "s3cret"));
            Assert.Equal(0, Cm(mFixture.Work, "listusers", mFixture.Server));
        }
        finally
        {
            // The fixture's saved client config uses the original password, so it is set back here
            // even if an assert failed.
            ChangePassword("n3w", "s3cret");
            Console.SetIn(stdin);
        }
    }

    [Fact]
    public void ReadOnlyModeRefusesCheckinsAndTheServerAnswersBenchmarkAndDatabaseCheck()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("readonly");
        string dir = wkInfo.ClientPath;

        Assert.Equal(0, Cm(dir, "admin", "readonly", "enter"));
        string status = StandInFixture.Cm(dir, "admin", "readonly", "status").Output;
        File.AppendAllText(StandInFixture.PathOf(wkInfo, "Player.cs"), "// more\n");
        // The check-in's exception is recorded instead of thrown, so read-only mode is left on the
        // next line before any assert can fail.
        Exception refused = Record.Exception(() => StandInFixture.CheckIn(wkInfo, "refused"));
        Assert.Equal(0, Cm(dir, "admin", "readonly", "leave"));

        Assert.Equal("The server is in read-only mode\n", status);
        // The "as" cast turns an exception of another type, or none at all, into null, so the
        // assert fails instead of throwing.
        Assert.Equal("SERVER_READONLY_ENABLED", (refused as CmException)?.KeyMessage);
        Assert.Equal("The server is not in read-only mode\n", StandInFixture.Cm(dir, "admin", "readonly", "status").Output);
        // shutdown is refused with exit code 1.
        Assert.Equal(1, Cm(dir, "admin", "--debug", "shutdown"));
        // With 2 MB in one iteration, the report must show one upload line and one download line.
        Assert.Matches(@"Network upload test\n\tIteration 1: 2 MB in .*\nNetwork download test\n\tIteration 1: 2 MB in ",
            StandInFixture.Cm(dir, "iostats", mFixture.Server, "--nettotalmb=2", "--networkiterations=1").Output);
        Assert.Equal((0, "CmdMessageProceedCheckdb\nCmdRepoResultCheckdb\n  NoErrorsDetected\n"),
            StandInFixture.Cm(dir, "checkdb", $"readonly@{mFixture.Server}"));
        Assert.Equal(0, Cm(dir, "checkdb", $"repserver:{mFixture.Server}"));
    }

    [Fact]
    public void ArchivedRevisionsAreRestoredFromTheirVolumes()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("archive");
        string dir = wkInfo.ClientPath;
        string volumes = Path.Combine(mFixture.Work, "volumes");
        Directory.CreateDirectory(volumes);

        // Both revisions go into volume files named from the --file prefix; the next line expects
        // two files in the folder.
        Assert.Equal(0, Cm(dir, "archive", "Assets/Player.cs#cs:1", "Assets/Enemy.cs#cs:1", "-c=old", $"--file={volumes}/old"));
        Assert.Equal(2, Directory.GetFiles(volumes).Length);
        // Restoring fails while no config names the folder that holds the volumes.
        Assert.Equal(1, Cm(dir, "archive", "--restore", "Assets/Player.cs#cs:1", "Assets/Enemy.cs#cs:1"));
        // externaldata.conf in the fixture's config folder lists the volumes folder, so the
        // restore below can find the files.
        File.WriteAllText(Path.Combine(mFixture.Work, "config", "externaldata.conf"), volumes + "\n");
        Assert.Equal(0, Cm(dir, "archive", "--restore", "Assets/Player.cs#cs:1", "Assets/Enemy.cs#cs:1"));

        // Restoring a revision that has already been restored prints CantRestoreNonArchivedData.
        Assert.Equal("CantRestoreNonArchivedData\n",
            StandInFixture.Cm(dir, "archive", "--restore", "Assets/Player.cs#cs:1").Output);
        File.Delete(StandInFixture.PathOf(wkInfo, "Player.cs"));
        // Undoing the local delete must rebuild Player.cs from the restored data.
        Assert.Equal(0, Cm(dir, "undo", "Assets/Player.cs"));
        Assert.Equal("class Player { }\n", File.ReadAllText(StandInFixture.PathOf(wkInfo, "Player.cs")));
    }

    // changeuserpassword reads the old password, the new one and its confirmation from standard input.
    int ChangePassword(string oldPassword, string newPassword)
    {
        // The three lines answer the prompts in order: old password, new password, confirmation.
        Console.SetIn(new StringReader($"{oldPassword}\n{newPassword}\n{newPassword}\n"));
        return Cm(mFixture.Work, "changeuserpassword");
    }

    /// <summary>
    /// Keeps only the exit code, for asserts that do not look at the output.
    /// </summary>
    static int Cm(string dir, params string[] args)
    {
        return StandInFixture.Cm(dir, args).ExitCode;
    }

    readonly StandInFixture mFixture;
}
