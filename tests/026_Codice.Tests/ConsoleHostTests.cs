using System.IO;

using Xunit;

// The console commands as the host program `cm` runs them: a command line in, an exit code and output back.
[Collection("stand-in server")]
public class ConsoleHostTests
{
    public ConsoleHostTests(StandInFixture fixture)
    {
        mFixture = fixture;
    }

    [Fact]
    public void HelpAndAnUnknownCommandListTheCommands()
    {
        (int exitCode, string output) = StandInFixture.Cm(mFixture.Work, "help");
        Assert.Equal(0, exitCode);
        Assert.Contains("workspacestatus", output);
        Assert.DoesNotContain("wktreenodestatus", output);

        (exitCode, output) = StandInFixture.Cm(mFixture.Work, "nosuch");
        Assert.Equal(1, exitCode);
        Assert.Contains("Unknown command 'nosuch'", output);
        Assert.Contains("partial", output);

        (exitCode, output) = StandInFixture.Cm(mFixture.Work, "help", "branch", "create");
        Assert.Equal(0, exitCode);
        Assert.Contains("CMD_HELP_BRANCH_CREATE", output);
    }

    [Fact]
    public void RepositoryAndWorkspaceAreCreatedAndListed()
    {
        Assert.Equal(0, StandInFixture.Cm(mFixture.Work, "repository", "create", "hostrep").ExitCode);
        Assert.Contains($"hostrep@{mFixture.Server}", StandInFixture.Cm(mFixture.Work, "repository", "list").Output);

        string wkPath = Path.Combine(mFixture.Work, "hostwk");
        Assert.Equal(0, StandInFixture.Cm(
            mFixture.Work, "workspace", "create", "hostwk", wkPath, $"--repository=hostrep@{mFixture.Server}").ExitCode);
        Assert.Contains(wkPath, StandInFixture.Cm(mFixture.Work, "workspace", "list").Output);
    }

    readonly StandInFixture mFixture;
}
