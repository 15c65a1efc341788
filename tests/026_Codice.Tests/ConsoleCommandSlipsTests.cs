/*
 * Tests that check how console commands parse their arguments and format their output, such as
 * formats, option names, argument counts and selector writing. Triggers and profiles live on the
 * server and are shared by every test, so the tests that create them delete them in a finally
 * block. The user ignore.conf is also shared, and its test removes the pattern it adds. Results
 * are read either as tuples from StandInFixture.Cm or through its ExitCode and Output.
 */
using System;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using Xunit;

// Console commands run with their command lines through the host `cm`, against the stand-in server.
[Collection("stand-in server")]
public class ConsoleCommandSlipsTests
{
    public ConsoleCommandSlipsTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void QueryKeepsTheStarOfItsQuery()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("query");

        (int exitCode, string output) = StandInFixture.Cm(wkInfo.ClientPath, "query", "SELECT * FROM changeset");

        Assert.Equal(0, exitCode);
        // The query text reaches the server with its "*" intact, so the first changeset's comment
        // is listed.
        Assert.Contains("two scripts", output);
    }

    [Fact]
    public void TypedTriggerListPrintsTheTypeAtFourAndTheFilterAtFive()
    {
        // The trigger is created on the server from the Work folder, with a filter given as an
        // option.
        StandInFixture.Cm(mFixture.Work, "trigger", "create", "before-mklabel", "lint", "/bin/lint", "--filter=*.cs");
        try
        {
            (int exitCode, string output) = StandInFixture.Cm(
                mFixture.Work, "trigger", "list", "before-mklabel", "--format={1}|{4}|{5}");

            Assert.Equal(0, exitCode);
            Assert.Equal("lint|before-mklabel|*.cs" + Environment.NewLine, output);
        }
        finally
        {
            // Cleanup runs even when an assertion fails, so the trigger does not stay for later
            // tests.
            StandInFixture.Cm(mFixture.Work, "trigger", "delete", "before-mklabel", "1");
        }
    }

    [Fact]
    public void AfterMergeTriggerIsTakenInEitherOrder()
    {
        Assert.Equal(0, StandInFixture.Cm(mFixture.Work, "trigger", "create", "after-merge", "notify", "/bin/notify").ExitCode);
        try
        {
            // The trigger is created as after-merge and listed as merge-after, so both spellings
            // must name the same type.
            Assert.Equal((0, "notify|after-merge" + Environment.NewLine),
                StandInFixture.Cm(mFixture.Work, "trigger", "list", "merge-after", "--format={1}|{4}"));
        }
        finally
        {
            StandInFixture.Cm(mFixture.Work, "trigger", "delete", "after-merge", "1");
        }
    }

    [Fact]
    public void MissingAndExtraArgumentsShowTheUsage()
    {
        string dir = mFixture.Work;
        string selector = Path.Combine(mFixture.Work, "arguments.selector");
        // The selector file is valid, so checkselectorsyntax fails only because of its extra
        // argument.
        File.WriteAllText(selector, "repository \"arguments\"\n  path \"/\"\n    branch \"/main\"\n");

        // Each call has one argument missing or one too many, and each must exit 1 and print its
        // command's usage.
        AssertUsage("CMD_USAGE_BRANCH_RENAME", StandInFixture.Cm(dir, "branch", "rename", "/main/task4"));
        AssertUsage("CMD_USAGE_BRANCH_DELETE", StandInFixture.Cm(dir, "branch", "delete"));
        AssertUsage("CMD_USAGE_CHECKSELECTORSYNTAX",
            StandInFixture.Cm(dir, "checkselectorsyntax", "--file=" + selector, "extra"));
        AssertUsage("CMD_USAGE_CHECKCONNECTION", StandInFixture.Cm(dir, "checkconnection", "extra"));
        AssertUsage("CMD_USAGE_GETCONFIG", StandInFixture.Cm(dir, "getconfig", "location", "defaultrepserver"));
        AssertUsage("CMD_USAGE_ADD", StandInFixture.Cm(dir, "partial", "add"));
    }

    [Fact]
    public void SelectorAtADatePinsTheChangesetAsUpdateWritesIt()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("atdate");

        (int _, string output) = StandInFixture.Cm(wkInfo.ClientPath, "manipulateselector", "--atdate=2100-01-01");

        // A date later than every changeset pins the head, changeset 1, in the form that update
        // writes into the selector.
        Assert.Contains("br \"/main\" changeset \"1\"", output);
    }

    [Fact]
    public void ShelveAppliesAtTheMountAndPushTakesNoAcl()
    {
        WorkspaceInfo wkInfo = mFixture.NewWorkspace("mount");
        string dir = wkInfo.ClientPath;
        string player = StandInFixture.PathOf(wkInfo, "Player.cs");
        StandInFixture.Cm(dir, "checkout", player);
        File.WriteAllText(player, "class Player { int lives; }\n");
        StandInFixture.Cm(dir, "shelveset", "create", player, "-c=wip");
        // The undo restores the original file, so the content checked below can only come from
        // applying the shelve.
        StandInFixture.Cm(dir, "undo", player);
        StandInFixture.Cm(dir, "repository", "create", "mountcopy");

        (int exitCode, string _) = StandInFixture.Cm(dir, "shelveset", "apply", "sh:1", "--mount=/");
        (int _, string pushOutput) = StandInFixture.Cm(
            dir, "push", "br:/main@mount@" + mFixture.Server, "mountcopy@" + mFixture.Server, "--noacl");

        Assert.Equal(0, exitCode);
        Assert.Equal("class Player { int lives; }\n", File.ReadAllText(player));
        Assert.DoesNotContain(
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdUnexpectedOption), pushOutput);
    }

    [Fact]
    public void RemovedIgnorePatternLeavesIgnoreConf()
    {
        // This is the user-level ignore.conf that "--allworkspaces" writes to.
        string ignoreConf = Path.Combine(UserConfigFolder.GetFolder(), "ignore.conf");

        StandInFixture.Cm(mFixture.Work, "addignorepattern", "--allworkspaces", "*.bak");
        StandInFixture.Cm(mFixture.Work, "addignorepattern", "--allworkspaces", "--remove", "*.bak");

        // After the add and the remove, the pattern is absent while the file is still readable.
        Assert.DoesNotContain("*.bak", File.ReadAllLines(ignoreConf));
    }

    [Fact]
    public void ProfileListPrintsTheNewlineOfItsFormat()
    {
        StandInFixture.Cm(mFixture.Work, "profile", "create", "--server=" + mFixture.Server,
            "--username=alice", "--password=s3cret", "--workingmode=UPWorkingMode");

        try
        {
            (int _, string output) = StandInFixture.Cm(
                mFixture.Work, "profile", "list", "--format={name}{newline}");

            // Each profile name is followed by two newlines: one from {newline} and one ending the
            // line; the expected text is built from every persistent profile, not only the new
            // one.
            Assert.Equal(
                string.Concat(CmConnection.Get().GetProfileManager().GetPersistentProfiles().Select(
                    profile => profile.Name + Environment.NewLine + Environment.NewLine)),
                output);
        }
        finally
        {
            // The profile is deleted even on failure, so later tests see no extra profile.
            StandInFixture.Cm(mFixture.Work, "profile", "delete", "1");
        }
    }

    static void AssertUsage(string usageKey, (int ExitCode, string Output) result)
    {
        // Usage errors exit 1, and the output holds the localized usage text for the key given.
        Assert.Equal(1, result.ExitCode);
        Assert.Contains(CmHelpLocalization.GetString(usageKey), result.Output);
    }

    readonly StandInFixture mFixture;
}
