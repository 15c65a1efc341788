// Does the GUI plug-in's part for 026's version-control client: at start-up it points the user config folder at a
// work folder, configures logging, configures the client against a server (validate, ask its working mode, save
// client.conf), registers the in-process handlers and opens the connection; then it runs the plug-in's jobs: on the
// file system (ignore rules, selector) and, over 026's own protocol, against the stand-in server of stubs/CodiceServer
// on this machine (repositories, workspaces, the version-control cycle: add, check in, pending changes and diff, undo,
// branch and switch, update, history; sign-in).
// usage: mono 026_Codice.Example.exe [work folder]
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using Codice.Utils;
using CodiceServer;
using PlasticGui;
using PlasticGui.Configuration;
using PlasticGui.Configuration.TeamEdition;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow.PendingChanges;

static class Program
{
    static int Main(string[] args)
    {
        string work = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "026_Codice.Example"));
        if (Directory.Exists(work))
            Directory.Delete(work, true);

        // User config folder: the library's own setting moves it out of the user's home.
        Environment.SetEnvironmentVariable("PLASTIC_HOME", Path.Combine(work, "config"));
        UserConfigFolder.Initialize("plastic4");
        Console.WriteLine($"config folder: {UserConfigFolder.GetFolder()}");

        // Logging: a log4net configuration in the config folder, read through the library's wrapper.
        string logConf = ConfigFileLocation.GetConfigFilePath("plastic.log.conf");
        File.WriteAllText(logConf, string.Format(LOG_CONF, Path.Combine(UserConfigFolder.GetFolder(), "plastic.log")));
        Configurator.Configure(logConf);
        ILog log = LogManager.GetLogger("Example");
        log.Info("start-up");

        using (StandInServer standIn = new StandInServer("alice", "s3cret"))
        {
            standIn.Start();
            string server = $"{standIn.EndPoint.Address}:{standIn.EndPoint.Port}";

            // Client config: what the configuration dialog does on a first run.
            Console.WriteLine($"needs configuration: {ConfigurationChecker.NeedConfiguration()}");
            if (!ValidateServerAndCreds.IsValidInput(server, "alice", SEIDWorkingMode.UPWorkingMode, "s3cret", Console.WriteLine))
                return 1;
            SEIDWorkingMode mode = ServerWorkingMode.Load(server);
            Console.WriteLine($"server {server} works in {mode}");
            ConfigurationActions.SaveClientConfig(server, mode, "alice", "s3cret");
            Console.WriteLine($"needs configuration: {ConfigurationChecker.NeedConfiguration()}, " +
                $"server in client.conf: {ClientConfig.Get().GetWorkspaceServer()}");

            // In-process handlers and the connection.
            ClientHandlers.Register();
            CmConnection.Get();

            // Cloud sign-in and organisations, against the web API stand-in.
            CloudSignIn.Run();

            // Repositories on the server.
            RepositoryInfo repository = Plastic.API.CreateRepository(server, "demo");
            Console.WriteLine($"created repository {repository.Name} ({repository.Id}) owned by {repository.Owner.Data}");
            Console.WriteLine($"repository 'demo' exists: {Plastic.API.CheckRepositoryExists(server, "demo")}, " +
                $"'other' exists: {Plastic.API.CheckRepositoryExists(server, "other")}");
            foreach (RepositoryInfo listed in Plastic.API.GetAllRepositories(server, true))
                Console.WriteLine($"listed repository: {listed.Name}@{listed.Server}");

            // Workspace on the file system, on the repository's main branch.
            string wkPath = Path.Combine(work, "demo_wk");
            Directory.CreateDirectory(Path.Combine(wkPath, "Assets"));
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(wkPath, "demo_wk", $"demo@{server}");
            Console.WriteLine($"created workspace {wkInfo.Name} at {wkInfo.ClientPath}");
            string assets = Path.Combine(wkPath, "Assets");
            Console.WriteLine($"workspace of {assets}: {Plastic.API.GetWorkspaceFromPath(assets).Name}");

            // Ignore rules of the workspace.
            AddIgnoreRules.ForUnity(wkPath, null);
            Console.WriteLine($"ignore.conf has {File.ReadAllLines(Path.Combine(wkPath, "ignore.conf")).Length} rules");
            WkIgnoredFilesFilter filter = WkIgnoredFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkPath, false);
            foreach (string path in new[] { "Library/cache.bin", "Assets/Player.cs", "Assets/notes.private" })
                Console.WriteLine($"{path} ignored: {filter.IsIgnored(Path.Combine(wkPath, path))}");

            // Selector for the repository.
            string selectorText = SelectorBuilder.GetSampleSelector(repository.Name, server, "main");
            WorkspaceSelector selector = SelectorManager.ParseSelector(selectorText);
            Console.WriteLine($"selector: repository {selector.Selectors[0].name}, " +
                $"path {selector.Selectors[0].items[0].path}, branch {selector.Selectors[0].items[0].branch.name}");

            RunCoreCycle(wkInfo, work);

            // Sign-in stays in force: the server refuses a wrong password.
            ConfigurationActions.SaveClientConfig(server, mode, "alice", "wrong");
            CmConnection.Reset();
            try
            {
                Plastic.API.GetAllRepositories(server, true);
                Console.WriteLine("wrong password: accepted");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"wrong password: refused ({ex.GetType().Name})");
            }
        }

        log.Info("done");
        LogManager.Shutdown();
        Console.WriteLine($"log lines: {File.ReadAllLines(Path.Combine(UserConfigFolder.GetFolder(), "plastic.log")).Length}");
        return 0;
    }

    // The version-control cycle on the workspace, as the plug-in's views run it.
    static void RunCoreCycle(WorkspaceInfo wkInfo, string work)
    {
        string player = Path.Combine(wkInfo.ClientPath, "Assets", "Player.cs");
        string enemy = Path.Combine(wkInfo.ClientPath, "Assets", "Enemy.cs");
        File.WriteAllText(player, "class Player { }\n");
        File.WriteAllText(enemy, "class Enemy { }\n");

        IList checkouts;
        Plastic.API.Add(new[] { player, enemy }, new AddOptions { AddPrivateParents = true, CheckoutParent = true }, out checkouts);
        CheckinResult ci = CheckIn(wkInfo, "two scripts");
        Console.WriteLine($"checked in changeset {ci.LastCreatedChangesetId}");

        // A checked-out, edited file shows as a pending change with its diff against the checked-in revision; undoing
        // the checkout puts its content back.
        Plastic.API.Checkout(new[] { player });
        File.WriteAllText(player, "class Player { int health; }\n");
        foreach (ChangeInfo change in GetStatus.ForWorkspace(wkInfo, GetStatus.DefaultOptions(), new MovedMatchingOptions()).Changes)
        {
            DiffInfo diff = Plastic.API.GetDiffInfo(wkInfo, change);
            Console.WriteLine($"pending: {change.ChangeTypes} {change.Path}, was \"{File.ReadAllText(diff.Left.file).Trim()}\", " +
                $"is \"{File.ReadAllText(diff.Right.path).Trim()}\"");
        }
        Plastic.API.UndoCheckout(wkInfo, new[] { player }, null);
        Console.WriteLine($"after undo: {File.ReadAllText(player).Trim()}");

        File.WriteAllText(player, "class Player { int lives; }\n");
        Console.WriteLine($"checked in changeset {CheckIn(wkInfo, "lives").LastCreatedChangesetId}");

        // A branch from the loaded changeset: switch to it and back.
        RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
        BranchInfo task = Plastic.API.MkBranch(repSpec, "/main/task1", Plastic.API.GetLoadedChangeset(wkInfo), "task");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, task, null, null, null, null);
        Console.WriteLine($"switched to {task.Name}: {string.Join(", ", Directory.GetFiles(Path.GetDirectoryName(player)).Select(Path.GetFileName))}");
        Plastic.API.SwitchToBranch(wkInfo, repSpec, Plastic.API.GetBranchInfo(repSpec, "/main"), null, null, null, null);
        Console.WriteLine($"back on /main at changeset {Plastic.API.GetLoadedChangeset(wkInfo)}");

        // A second workspace gets the files by an update.
        string otherPath = Path.Combine(work, "other_wk");
        WorkspaceInfo other = Plastic.API.CreateWorkspace(otherPath, "other_wk", repSpec.ToString());
        Plastic.API.UpdateToLatest(other, UpdateFlags.None, null, null);
        Console.WriteLine($"updated {other.Name}: Player.cs has \"{File.ReadAllText(Path.Combine(otherPath, "Assets", "Player.cs")).Trim()}\"");

        // The history of a file.
        long itemId = Plastic.API.GetWorkspaceTreeNode(player).RevInfo.ItemId;
        foreach (HistoryRevision revision in Plastic.API.GetRevisionHistory(Plastic.API.GetRepositoryInfo(repSpec), itemId).Revisions)
            Console.WriteLine($"history of Player.cs: changeset {revision.ChangeSet} by {revision.Owner.Data}: {revision.Comment}");
    }

    // As the pending changes view checks in: the local changes become workspace changes, then they are checked in.
    static CheckinResult CheckIn(WorkspaceInfo wkInfo, string comment)
    {
        List<ChangeInfo> changes = GetStatus.ForWorkspace(wkInfo, GetStatus.DefaultOptions(), new MovedMatchingOptions()).Changes;
        List<string> paths = LocalChangesApplier.ApplyLocalChanges(wkInfo, changes, LocalChangesApplier.Operation.Checkin).PendingChangesPaths;
        return Plastic.API.CreateCheckInOperation().Run(new CheckinParams
        {
            paths = paths.Count > 0 ? paths.ToArray() : new[] { wkInfo.ClientPath },
            comment = comment, time = DateTime.MinValue, flags = CheckinFlags.ProcessSymlinks
        });
    }

    const string LOG_CONF = @"<log4net>
  <appender name=""File"" type=""log4net.Appender.FileAppender"">
    <file value=""{0}"" />
    <layout type=""log4net.Layout.PatternLayout""><conversionPattern value=""%date %-5level %logger - %message%newline"" /></layout>
  </appender>
  <root><level value=""INFO"" /><appender-ref ref=""File"" /></root>
</log4net>";
}
