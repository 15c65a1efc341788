// Does the host's part for 026's console commands, as its command-line program `cm`: the client's start-up (user
// config folder, in-process handlers, the console's credentials prompt), the command table built with
// CommandWithName, and a command line run by the command it names, whose exit code is the program's.
// usage: mono cm.exe <command> [arguments]; cm help [command]
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Admin;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Utils;

/// <summary>
/// Main does the process start-up once and hands the arguments to Run. Run holds all the
/// per-command-line work, and its return value is the process's exit code.
/// </summary>
public static class CmProgram
{
    /// <summary>
    /// Main returns whatever Run returns, so a command's exit code reaches the shell unchanged.
    /// </summary>
    static int Main(string[] args)
    {
        // The user config folder (PLASTIC_HOME moves it) holds client.conf, which the connection reads.
        UserConfigFolder.Initialize("plastic4");
        // The console prompt is registered before Run, so it is already in place when any command
        // meets a server that wants credentials.
        PlasticMethodExceptionHandling.InitializeAskCredentialsUi(new ConsoleAskCredentials());
        return Run(args);
    }

    /// <summary>
    /// One command line becomes one exit code. With no arguments, or a bare "help", the commands
    /// are listed and OK is returned. With "help &lt;command&gt;", that command's help is printed.
    /// An unknown name prints an error and the list, and returns ERROR. In every other case the
    /// client options are applied, the handlers registered, the configuration checked and the
    /// command executed. Any exception along the way becomes ERROR plus its message.
    /// </summary>
    public static int Run(string[] args)
    {
        // The table is built afresh on each call, so nothing is shared between two calls of Run.
        Dictionary<string, CommandWithName> commands = BuildCommandTable();

        // args.Length is tested first, so args[0] is never read from an empty array. "cm" and "cm
        // help" take the same path.
        if (args.Length == 0 || (args[0] == "help" && args.Length == 1))
            return PrintCommands(commands, BaseCommandsConstants.EXIT_CODE_OK);

        bool bHelp = args[0] == "help";
        // "cm help add x" becomes ["add", "x"]. From here on, the lookup and CommandLineArguments
        // see the command name first, just as in a normal run.
        if (bHelp)
            args = args.Skip(1).ToArray();

        CommandWithName command;
        // The dictionary uses the default comparer, so names match case-sensitively: "Add" is
        // unknown, while "add" is found.
        if (!commands.TryGetValue(args[0], out command))
        {
            Console.Error.WriteLine($"Unknown command '{args[0]}'.");
            // The error goes to standard error, but the command list goes to standard output.
            return PrintCommands(commands, BaseCommandsConstants.EXIT_CODE_ERROR);
        }

        // The try covers argument parsing, help, configuration and execution. Any failure is
        // reduced to its message and ERROR, with no stack trace printed.
        try
        {
            CommandLineArguments cla = new CommandLineArguments(args);
            // The printer is set before the help/execute split, so both paths use the same command
            // object with it attached.
            command.Command.SetConsolePrinter(new ShellConsolePrinter());

            // Help returns before the configuration steps, so "cm help <command>" works on a
            // client that has never been configured.
            if (bHelp)
            {
                Console.WriteLine(command.Command.GetHelp(cla));
                return BaseCommandsConstants.EXIT_CODE_OK;
            }

            string errorMessage;
            // Only commands that report needing a configured client have client options applied.
            // If applying them fails, the message it gives is printed and nothing runs.
            if (cla.IsCommandThatRequiresClientConfigured() &&
                !CommandLineArguments.TryApplyClientConfigurationArguments(cla, out errorMessage))
            {
                Console.Error.WriteLine(errorMessage);
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // After the command line's client options: the connection reads the client config they name.
            ClientHandlers.Register();

            // This check comes after the options and the handler registration, so it sees the
            // client config that the command line named. When that config is missing, the expected
            // client.conf path is reported instead of running the command.
            if (cla.IsCommandThatRequiresClientConfigured() && !ClientConfig.Get().IsInitialized())
            {
                Console.Error.WriteLine(
                    $"The client is not configured: {ConfigFileLocation.GetConfigFilePath("client.conf")} " +
                    "is missing. Run 'cm configureclient' first.");
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            // The command's own return value is the program's exit code.
            return command.Command.Execute(cla);
        }
        catch (Exception ex)
        {
            // Only Message is printed. The exception type and inner exceptions are not shown.
            Console.Error.WriteLine(ex.Message);
            return BaseCommandsConstants.EXIT_CODE_ERROR;
        }
    }

    /// <summary>
    /// Prints the usage line and the visible commands, then returns the exitCode it was given, so
    /// callers can report and return in one statement. Distinct drops repeated CommandWithName
    /// entries from Values, so an entry reachable under several keys is printed once. Entries with
    /// IsVisible false are skipped. Each description is asked for with a CommandLineArguments
    /// holding only the long name, and the name is left-aligned in a 24-character column.
    /// </summary>
    static int PrintCommands(Dictionary<string, CommandWithName> commands, int exitCode)
    {
        Console.WriteLine("usage: cm <command> [arguments]; cm help <command>");
        foreach (CommandWithName command in commands.Values.Distinct().Where(c => c.IsVisible))
            Console.WriteLine($"  {command.LongCommandName,-24}{command.Command.GetDescription(new CommandLineArguments(new[] { command.LongCommandName }))}");
        return exitCode;
    }

    // Each top-level command once, under the name its help keys give, lower-cased, and the other names the
    // project's own code gives it; subcommands are routed by their parents.
    static Dictionary<string, CommandWithName> BuildCommandTable()
    {
        // Keys are command-line names under the default, case-sensitive comparer. This same
        // dictionary is what Run looks names up in.
        Dictionary<string, CommandWithName> commands = new Dictionary<string, CommandWithName>();
        // Entries marked IsVisible = false are still registered: they run when named but are left
        // out of the listing. The two entries built with extra names ("configure"/"cfg" for
        // configureclient, "rm" for remove) use the four-argument constructor.
        CommandWithName[] table = new CommandWithName[]
        {
            new CommandWithName("acl", new AclCmd()),
            new CommandWithName("activateuser", new ActivateUserCmd()),
            new CommandWithName("add", new AddCmd()),
            new CommandWithName("addignorepattern", new AddIgnorePatternCmd()) { IsVisible = false },
            new CommandWithName("admin", new AdminCmd()),
            new CommandWithName("annotate", new AnnotateCmd()),
            new CommandWithName("applylocal", new ApplyLocalChangesCmd()),
            new CommandWithName("archive", new ArchiveCmd()),
            new CommandWithName("attribute", new AttributeCmd()),
            new CommandWithName("autoci", new AutoCheckinCmd()),
            new CommandWithName("branch", new BranchCmd()),
            new CommandWithName("brex", new BrExCmd()),
            new CommandWithName("changelist", new ChangelistCmd()),
            new CommandWithName("changerevisiontype", new ChangeRevisionTypeCmd()),
            new CommandWithName("changeset", new ChangesetCmd()),
            new CommandWithName("changeuserpassword", new ChangeUserPasswordCmd()),
            new CommandWithName("checkconnection", new CheckConnectionCmd()),
            new CommandWithName("checkdb", new CheckDBIntegrityCmd()),
            new CommandWithName("checkout", new CheckoutCmd()),
            new CommandWithName("checkselectorsyntax", new CheckSelectorSyntaxCmd()),
            new CommandWithName("clone", new CloneCmd()),
            new CommandWithName(string.Empty, "configureclient",
                new[] { "configure", "cfg" }, new ConfigureClientCmd()),
            new CommandWithName("deactivateuser", new DeactivateUserCmd()),
            new CommandWithName("diff", new DiffCmd()),
            new CommandWithName("diffmetrics", new DiffMetricsCmd()),
            new CommandWithName("fastimport", new FastImportCmd()),
            new CommandWithName("fileinfo", new FileInfoCmd()),
            new CommandWithName("find", new FindQueryCmd()),
            new CommandWithName("findprivate", new FindPrivateCmd()),
            new CommandWithName("getconfig", new GetConfigCmd()),
            new CommandWithName("getlanguage", new GetLanguageCmd()) { IsVisible = false },
            new CommandWithName("getrevision", new GetRevisionCmd()),
            new CommandWithName("getstatus", new GetStatusCmd()),
            new CommandWithName("getworkspaceinfo", new GetWorkspaceWorkingInfoCmd()),
            new CommandWithName("history", new RevisionHistoryCmd()),
            new CommandWithName("iostats", new IOStatsCmd()),
            new CommandWithName("label", new LabelCmd()),
            new CommandWithName("licenseinfo", new LicenseInfoCmd()),
            new CommandWithName("linktask", new LinkTaskCmd()),
            new CommandWithName("listusers", new ListUsersCmd()),
            new CommandWithName("lockcreate", new LockCreateCmd()),
            new CommandWithName("manipulateselector", new ManipulateSelectorCmd()),
            new CommandWithName("merge", new MergeCmd()),
            new CommandWithName("move", new MoveCmd()),
            new CommandWithName("objectspec", new ObjectSpecCmd()),
            new CommandWithName("obliterate", new ObliterateCmd()),
            new CommandWithName("partial", new PartialCmd()),
            new CommandWithName("profile", new ProfileCmd()),
            new CommandWithName("pull", new PullCmd()),
            new CommandWithName("push", new PushCmd()),
            new CommandWithName("query", new QueryCmd()),
            new CommandWithName(string.Empty, "remove", new[] { "rm" }, new RmCmd()),
            new CommandWithName("replicate", new ReplicateCmd()),
            new CommandWithName("repository", new RepositoryCmd()),
            new CommandWithName("revert", new RevertCmd()),
            new CommandWithName("revisiontree", new RevisionTreeCmd()),
            new CommandWithName("setowner", new SetOwnerCmd()),
            new CommandWithName("setselector", new SetSelectorCmd()),
            new CommandWithName("shelve", new ShelveCmd()),
            new CommandWithName("shelveset", new ShelvesetCmd()),
            new CommandWithName("showacl", new ShowAclCmd()),
            new CommandWithName("showfindobjects", new ShowFindObjectsCmd()),
            new CommandWithName("showowner", new ShowOwnerCmd()),
            new CommandWithName("showpendingmergelinks", new ShowPendingMergeLinksCmd()),
            new CommandWithName("showpermissions", new ShowPermissionsCmd()),
            new CommandWithName("showselector", new ShowSelectorCmd()),
            new CommandWithName("switch", new SwitchCmd()),
            new CommandWithName("switchtobranch", new SwitchToBranchCmd()),
            new CommandWithName("trigger", new TriggerCmd()),
            new CommandWithName("tube", new TubeCmd()),
            new CommandWithName("undelete", new UndeleteCmd()),
            new CommandWithName("undo", new UndoCmd()),
            new CommandWithName("undochange", new UndoChangeCmd()),
            new CommandWithName("undocheckout", new UndoCheckoutCmd()),
            new CommandWithName("undocheckoutunchanged", new UncoUnchangedCmd()),
            new CommandWithName("update", new UpdateWorkspaceCmd()),
            new CommandWithName("wktreenodestatus", new WkTreeNodeStatusCmd()) { IsVisible = false },
            new CommandWithName("workspace", new WorkspaceCmd()),
            new CommandWithName("workspacestatus", new WorkspaceStatusCmd()),
            new CommandWithName("xlink", new XLinkCmd()),
        };

        // Each entry adds its own keys through the dictionary passed by ref. The table's order is
        // the order of registration.
        foreach (CommandWithName command in table)
            command.RegisterCommand(ref commands);
        return commands;
    }
}
