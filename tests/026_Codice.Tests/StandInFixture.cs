using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using CodiceServer;
using PlasticGui;
using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WorkspaceWindow.PendingChanges;
using Xunit;

// The plug-in's start-up once for the tests that need the server: a user config folder of their own, the client
// configured against the stand-in server on a free port, the in-process handlers and the connection.
public class StandInFixture : IDisposable
{
    public StandInFixture()
    {
        Work = Path.Combine(Path.GetTempPath(), "026_Codice.Tests." + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PLASTIC_HOME", Path.Combine(Work, "config"));
        UserConfigFolder.Initialize("plastic4");

        mServer = new StandInServer("alice", "s3cret");
        mServer.Start();
        Server = $"{mServer.EndPoint.Address}:{mServer.EndPoint.Port}";

        ConfigurationActions.SaveClientConfig(Server, SEIDWorkingMode.UPWorkingMode, "alice", "s3cret");
        ClientHandlers.Register();
        CmConnection.Get();
    }

    public readonly string Work;
    public readonly string Server;

    // A workspace of its own repository, with Assets/Player.cs and Assets/Enemy.cs checked in.
    public WorkspaceInfo NewWorkspace(string name)
    {
        Plastic.API.CreateRepository(Server, name);
        WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(Path.Combine(Work, name), name, $"{name}@{Server}");
        Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "Assets"));
        File.WriteAllText(PathOf(wkInfo, "Player.cs"), "class Player { }\n");
        File.WriteAllText(PathOf(wkInfo, "Enemy.cs"), "class Enemy { }\n");
        CheckIn(wkInfo, "two scripts");
        return wkInfo;
    }

    // A second workspace of the same repository, updated to its head.
    public WorkspaceInfo OtherWorkspace(WorkspaceInfo wkInfo, string name)
    {
        WorkspaceInfo other = Plastic.API.CreateWorkspace(
            Path.Combine(Work, name), name, Plastic.API.GetRepositorySpec(wkInfo).ToString());
        Plastic.API.UpdateToLatest(other, UpdateFlags.None, null, null);
        return other;
    }

    public static string PathOf(WorkspaceInfo wkInfo, string file)
    {
        return Path.Combine(wkInfo.ClientPath, "Assets", file);
    }

    // As the pending changes view checks in: the local changes become workspace changes, then they are checked in.
    public static CheckinResult CheckIn(WorkspaceInfo wkInfo, string comment)
    {
        List<string> paths = LocalChangesApplier.ApplyLocalChanges(
            wkInfo, Status(wkInfo), LocalChangesApplier.Operation.Checkin).PendingChangesPaths;

        return Plastic.API.CreateCheckInOperation().Run(new CheckinParams
        {
            paths = paths.Count > 0 ? paths.ToArray() : new[] { wkInfo.ClientPath },
            comment = comment, time = DateTime.MinValue, flags = CheckinFlags.ProcessSymlinks
        });
    }

    // The workspace's pending changes, as the pending changes view lists them.
    public static List<ChangeInfo> Status(WorkspaceInfo wkInfo)
    {
        return GetStatus.ForWorkspace(wkInfo, GetStatus.DefaultOptions(), new MovedMatchingOptions()).Changes;
    }

    // A command line run by the console command host in a folder, as a user runs `cm` there: its exit code, and its
    // output and error output together.
    public static (int ExitCode, string Output) Cm(string dir, params string[] args)
    {
        TextWriter stdout = Console.Out;
        TextWriter stderr = Console.Error;
        StringWriter output = new StringWriter();
        CurrentDirectory.Set(dir);
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            int exitCode = CmProgram.Run(args);
            return (exitCode, output.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    public void Dispose()
    {
        mServer.Dispose();
        try
        {
            Directory.Delete(Work, true);
        }
        catch (IOException)
        {
        }
    }

    readonly StandInServer mServer;
}

[CollectionDefinition("stand-in server")]
public class StandInCollection : ICollectionFixture<StandInFixture>
{
}
