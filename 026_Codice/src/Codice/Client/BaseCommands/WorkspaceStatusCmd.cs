/*
 * Reports workspace status from the console: Execute first turns the command line into a private
 * StatusUserOptions record and rejects unknown options and the --short plus XML combination. It
 * then fills a single WorkspaceStatusOutput step by step: item status, an optional configuration
 * header with the head or shelve changeset, the detected changes, changelists, and a merges
 * searcher. Finally it hands that output to a printer chosen from the format flags. GetUserOptions
 * calls ReadMachineReadableOptions before it reads mbMachineReadable, and Execute and the printer
 * helpers read that field after it. Search flags build up in one WorkspaceStatusOptions value
 * through bitwise OR across several helpers.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Changelist;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Codice.CM.WorkspaceServer.DataStore.Merge;
namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reports the status of the files and directories in a workspace.
    /// </summary>
    public class WorkspaceStatusCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACESTATUS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACESTATUS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACESTATUS");
        }

        /// <summary>
        /// Returns 1 when parsing fails, when --short meets an XML configuration, or when the
        /// status query gives null. Otherwise it prints and returns 0. A repository that can't be
        /// resolved, or a changelist that doesn't exist, makes it throw instead of returning a
        /// code.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            // A null result means an unknown option was already reported by GetUserOptions, so
            // only the usage text is added here.
            StatusUserOptions userOptions = GetUserOptions(cmdNotifier, cla);
            if (userOptions == null)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // This check runs before any workspace query, so the conflicting options cost no
            // server work.
            if (userOptions.xmlConfig != null &&
                userOptions.bShortOutputFormat)
            {
                cmdNotifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdStatusIncompatibleOptionsShortAndXml));
                return 1;
            }

            WorkspaceStatusCmdImpl cmdImpl = new WorkspaceStatusCmdImpl(cmdNotifier);

            WorkspaceStatusOutput statusOutput = new WorkspaceStatusOutput();

            IList wkStatus;
            // bNoStatus is set by --nostatus, --noheader or --short. When it holds, no status list
            // is queried and the output gets none.
            if (!userOptions.bNoStatus)
            {
                wkStatus = cmdImpl.GetStatus(userOptions.wkInfo, userOptions.bSelector);
                if (wkStatus == null)
                    return 1;

                statusOutput.SetWorkspaceStatus(wkStatus);
            }
            statusOutput.PrintHeadOnly = userOptions.bHead;

            // By default this block runs, because bNewHeader is true unless --cset or --compact
            // was given. --wkconfig and --head force it as well.
            if (userOptions.bPrintWkConfig || userOptions.bNewHeader ||
                userOptions.bHead)
            {
                WorkspaceConfigurationCalculator wkConfigCalculator =
                    new WorkspaceConfigurationCalculator();
                wkConfigCalculator.Calculate(userOptions.wkInfo, mbMachineReadable);

                string workingModeCode = wkConfigCalculator.GetWorkingModeCode();

                statusOutput.SetWorkspaceConfiguration(
                    WorkingModeCode.GetWorkingModeString(workingModeCode),
                    WorkingModeCode.GetSpecPrefix(workingModeCode),
                    wkConfigCalculator.GetWorkingObject(),
                    wkConfigCalculator.GetRepository());

                // Pending merge links are read only when changes will be read too, so --header and
                // --nochanges skip them.
                if(!userOptions.bNoChanges)
                {
                    statusOutput.SetPendingMergeLinks(cmdImpl.GetPendingMergeLinks(userOptions.wkInfo));
                }

                // Failing to resolve the repository throws rather than returning 1.
                RepositoryInfo repInfo = GetRepositoryFromPath(
                    userOptions.wkInfo.ClientPath);
                if (repInfo == null)
                    throw new CmException("COULDNT_GET_REPOSITORY_FROM_PATH",
                        userOptions.wkInfo.ClientPath);

                string server = repInfo.Server;
                string repName = repInfo.Name;

                // int.MaxValue is GetShelveset's marker for "no shelve id". In that case the last
                // changeset on the working branch is used instead, or -1 when no branch or
                // changeset is found. A shelve object "12" arrives here as -12.
                long shelveset = GetShelveset(wkConfigCalculator);
                if (shelveset == int.MaxValue)
                    shelveset = GetHeadChangeset(userOptions.wkInfo, repInfo);

                statusOutput.SetHeadWorkspaceStatus(server, repName, shelveset);
            }

            // Status and changes are printed together only when both were gathered and the output
            // is not XML.
            statusOutput.PrintStatusAndChanges = !userOptions.bNoStatus &&
                                                 !userOptions.bNoChanges &&
                                                 userOptions.xmlConfig == null;

            WorkspaceStatusResult statusResult = null;
            // bNoChanges also becomes true for --head, --selector and --cset, so those runs leave
            // statusResult null.
            if (!userOptions.bNoChanges)
            {
                statusResult = GetChanges(cmdImpl, userOptions);
            }

            statusOutput.SetStatusResult(statusResult);

            // finder stays null unless changelists are built. In that case
            // GetChangesMergesSearcher creates its own, so at most one finder is built per run.
            IChangedItemsMergesFinder finder = null;

            List<ChangeList> changesLists = new List<ChangeList>();

            // statusResult is null when bNoChanges is set; for example "--changelists --header"
            // reaches here with no changes read, and then no changelists are built.
            if (userOptions.bWithChangelists && statusResult != null)
            {
                finder = GetChangedItemsMergesFinder(userOptions.wkInfo);
                changesLists = GetChangeLists(userOptions, statusResult.Changes,
                    finder);
            }

            statusOutput.SetChangeLists(changesLists);

            // This is null with --nomergesinfo, which leaves the output without merge data.
            statusOutput.SetChangesMergesSearcher(
                GetChangesMergesSearcher(cmdImpl, finder, userOptions));

            IWorkspaceStatusPrinter printer = GetWorkspaceStatusPrinter(
                cmdNotifier, userOptions, mbMachineReadable);
            printer.PrintOutput(statusOutput);

            return 0;
        }

        /// <summary>
        /// Queries the whole workspace when no path or a wk: spec was given. Otherwise only the
        /// given path is searched, recursing to any depth.
        /// </summary>
        static WorkspaceStatusResult GetChanges(WorkspaceStatusCmdImpl cmdImpl, StatusUserOptions userOptions)
        {
            if (userOptions.bFullWkChanges)
            {
                return cmdImpl.GetChanges(
                    userOptions.wkInfo,
                    userOptions.statusOptions,
                    userOptions.matchingOptions);
            }

            return cmdImpl.GetChanges(
                userOptions.wkInfo,
                userOptions.path,
                userOptions.statusOptions,
                userOptions.matchingOptions,
                SearchChanges.RecursionDepth.Infinity);
        }

        static IWorkspaceStatusPrinter GetWorkspaceStatusPrinter(
            ICmdNotifier notifier, StatusUserOptions options, bool bMachineReadable)
        {
            WorkspaceStatusPrinterParams printerParams = new WorkspaceStatusPrinterParams();
            printerParams.IsMachineReadable = bMachineReadable;
            printerParams.HasToPrintHeadersInLegacyFormat = options.bPrintHeadersInLegacyFormat;
            printerParams.IsShortOutputFormat = options.bShortOutputFormat;
            printerParams.HasToForcePrintWkRootRelativePaths = options.bForceWkRootRelativePrinting;
            printerParams.HasToForcePrintFullPaths = options.bForceFullPathsPrinting;
            // New header and pretty format are turned off in machine-readable mode, while legacy
            // table format is forced on by it, by --compact or by --short.
            printerParams.NewHeader = options.bNewHeader && !bMachineReadable;
            printerParams.LegacyTableFormat =
                options.bLegacyTableFormat ? true : bMachineReadable;
            printerParams.PrettyFormat = options.bPrettyFormat && !bMachineReadable;
            // This is true only when FindChanged is on and SkipCheckIsCheckedoutChanged is off.
            // For example, --compact without --iscochanged sets the skip flag, so this ends up
            // false.
            printerParams.CheckedForChanged = AreAllSet(
                options.statusOptions, WorkspaceStatusOptions.FindChanged)
                && !AreAllSet(options.statusOptions, WorkspaceStatusOptions.SkipCheckIsCheckedoutChanged);

            return GetPrinter(notifier, options, printerParams);
        }

        static IWorkspaceStatusPrinter GetPrinter(ICmdNotifier notifier,
            StatusUserOptions options, WorkspaceStatusPrinterParams printerParams)
        {
            // The order decides precedence: legacy table wins over XML, so --compact together with
            // an XML configuration still uses the legacy printer.
            if (printerParams.LegacyTableFormat)
                return new LegacyFormatWorkspaceStatusPrinter(
                    options.wkInfo.ClientPath, printerParams, notifier);

            if (options.xmlConfig != null)
            {
                // XML output always uses workspace-root-relative paths, set on the shared params
                // object before the printer is built.
                printerParams.HasToForcePrintWkRootRelativePaths = true;
                return new XmlWorkspaceStatusPrinter(
                    options.wkInfo.ClientPath, options.xmlConfig, printerParams);
            }

            return new WorkspaceStatusPrinter(
                options.wkInfo.ClientPath, printerParams, notifier);
        }

        ChangesMergesSearcher GetChangesMergesSearcher(
            WorkspaceStatusCmdImpl cmdImpl,
            IChangedItemsMergesFinder finder,
            StatusUserOptions userOptions)
        {
            if (userOptions.bNoMergesInfo)
                return null;

            if (finder == null)
                finder = GetChangedItemsMergesFinder(userOptions.wkInfo);

            return cmdImpl.GetChangesMergesSeacher(finder);
        }

        IChangedItemsMergesFinder GetChangedItemsMergesFinder(WorkspaceInfo wkInfo)
        {
            return MergeDataStoreFactory.BuildChangedItemsMergesFinder(wkInfo);
        }

        /// <summary>
        /// Changelists are built from the detected changes plus the stored definitions. The store
        /// is rewritten only when MatchAllChangesAndPrivates confirms a whole-workspace run with
        /// every change search on. A named changelist then filters the list down to one entry,
        /// matched case-insensitively under the current culture. If no name matches,
        /// CHANGELIST_NOT_FOUND is thrown.
        /// </summary>
        List<ChangeList> GetChangeLists(
            StatusUserOptions userOptions,
            IList<ChangeInfo> changes,
            IChangedItemsMergesFinder finder)
        {
            var store = ChangeListStorage.CreateFromWorkspace(userOptions.wkInfo);
            ChangeListBuilder builder = new ChangeListBuilder(finder);

            var changeLists = builder.BuildChangeLists(changes, store);

            if (MatchAllChangesAndPrivates(userOptions))
                UpdateChangeListsStorage.ReplaceAll(changeLists, store);

            if (string.IsNullOrEmpty(userOptions.showGivenChangelist))
                return changeLists;

            foreach(var changeList in changeLists)
            {
                if (!changeList.ChangeListInfo.Name.Equals(userOptions.showGivenChangelist,
                    System.StringComparison.CurrentCultureIgnoreCase))
                    continue;

                return new List<ChangeList> { changeList };
            }

            throw new CmClientException("CHANGELIST_NOT_FOUND",
                userOptions.showGivenChangelist);
        }

        /// <summary>
        /// Flags are read in a fixed order, and some later steps override earlier ones. For
        /// example, bNoChanges is forced true for --head even though it started false.
        /// </summary>
        StatusUserOptions GetUserOptions(ICmdNotifier notifier, CommandLineArguments cla)
        {
            string strMistakenArg;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out strMistakenArg))
            {
                notifier.NotifyError(strMistakenArg);
                return null;
            }

            // This must precede the mbMachineReadable test further down.
            ReadMachineReadableOptions(cla);

            StatusUserOptions userOptions = new StatusUserOptions();

            userOptions.bSelector = cla["--selector"] != null ||
                                    cla["-s"] != null;

            // -p wins over --percentofsimilarity. A value N gives an allowed change ratio of
            // (100-N)/100, so -p 75 yields 0.25. Without the option the ratio is 0.2, and
            // non-integers or values outside 1..100 throw WRONG_PERCENT_VALUE. Text matches need
            // the same extension only with --txtsameext, while binary matches need it unless
            // --binanyext is given.
            userOptions.matchingOptions = BuildMovedMatchingOptions.FromCla(cla);

            userOptions.bNoStatus = cla["--nostatus"] != null ||
                                   cla["--noheader"] != null ||
                                   cla["--short"] != null;

            userOptions.bNoChanges = cla["--header"] != null ||
                                     cla["--nochanges"] != null;

            userOptions.bNoMergesInfo = cla["--nomergesinfo"] != null;

            // --short also turns on legacy table format below, and it disables status above.
            userOptions.bShortOutputFormat = cla ["--short"] != null;

            userOptions.bForceWkRootRelativePrinting = cla ["--wkrootrelativepaths"] != null ||
                                                        cla ["--wrp"] != null;
            userOptions.bForceFullPathsPrinting = cla ["--fullpaths"] != null ||
                                                  cla ["--fullpath"] != null ||
                                                  cla ["--fp"] != null;

            userOptions.bPrintWkConfig = cla["--wkconfig"] != null;
            // Defaults to true. Only --cset or --compact turn it off.
            userOptions.bNewHeader = cla["--cset"] == null && cla["--compact"] == null;

            userOptions.bHead = cla["--head"] != null;
            userOptions.bLegacyTableFormat = cla["--compact"] != null ||
                                             cla["--short"] != null;
            userOptions.bPrettyFormat = cla["--pretty"] != null;

            userOptions.bWithChangelists = cla["--changelists"] != null ||
                                           cla["--changelist"] != null;

            userOptions.xmlConfig = GetXmlOutputConfig(cla);
            // The checked-out-changed check is skipped for machine-readable, legacy table or XML
            // output unless --iscochanged is given explicitly.
            if ((mbMachineReadable || userOptions.bLegacyTableFormat || userOptions.xmlConfig != null) &&
                !cla.ContainsOption("--iscochanged"))
            {
                userOptions.statusOptions |= WorkspaceStatusOptions.SkipCheckIsCheckedoutChanged;
            }

            // With changelists, controlled changes are always searched in addition to whatever
            // else is requested.
            if(userOptions.bWithChangelists)
                SetControlledChanged(userOptions);

            // When present, the value of --changelist names the single changelist to show. With
            // --changelists it stays null, so all changelists are shown.
            userOptions.showGivenChangelist = cla["--changelist"];

            if(userOptions.bHead || userOptions.bSelector || cla["--cset"] != null)
            {
                userOptions.bNoChanges = true;
            }

            // With no positional argument, the current directory is used and the whole workspace
            // is queried. A wk: argument also selects the whole workspace. path stays null in both
            // cases and holds the argument otherwise.
            string arg = cla.ReadArgument();
            if (cla.ArgumentReadCount() == 0)
            {
                arg = Platform.GetPath(CurrentDirectory.Get());
                userOptions.bFullWkChanges = true;
            }

            if (IsWorkspaceSpec(arg))
            {
                userOptions.bFullWkChanges = true;
            }

            userOptions.wkInfo = GetWorkspaceInfo(arg);
            userOptions.path = userOptions.bFullWkChanges ? null : arg;
            // --noheaders (plural) turns off legacy-format headers, while --noheader (singular)
            // suppresses status above.
            userOptions.bPrintHeadersInLegacyFormat = cla ["--noheaders"] == null;

            if (cla ["--controlledchanged"] != null)
                SetControlledChanged(userOptions);

            // When no search-type option is given, or --all is, every change and private search is
            // enabled. Options such as --hiddenchanged, --cloaked, --symlink or --changelists are
            // not search types, so they add on top of the full set.
            if (cla["--all"] != null || !IsSearchTypeDefined (cla))
                SetAllChangedAndPrivatesOptions(userOptions);

            SetIndividualOptions(userOptions, cla);

            // Fallback: if nothing but ProcessSymlinks, or nothing at all, was selected,
            // controlled changes are searched.
            if (userOptions.statusOptions == WorkspaceStatusOptions.None ||
                userOptions.statusOptions == WorkspaceStatusOptions.ProcessSymlinks)
                SetControlledChanged(userOptions);

            return userOptions;
        }

        /// <summary>
        /// CheckCommandOptions rejects any option missing from this list, so a new option read in
        /// GetUserOptions must also be added here. Moved-matching and machine-readable option names
        /// are appended from shared lists.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string> {
                "--selector", "-s", "--noheader", "--nostatus", "--nochanges",
                "--header", "--controlledchanged", "--added", "--checkout", "--copied",
                "--replaced", "--deleted", "--moved", "--changed", "--hiddenchanged",
                "--localdeleted", "--localmoved", "--private", "--ignored",
                "--cloaked", "--cutignored", "--noheaders", "--dirwithchanges",
                "--nomergesinfo", "--short", "--wkrootrelativepaths", "--wrp",
                "--fullpaths", "--fullpath", "--fp", "--changelists", "--changelist",
                "--symlink", "--xml", "--encoding", "--wkconfig", "--cset",
                "--head", "--compact", "--pretty", "--all", "--iscochanged"};
            KnownCommandOptions.MovedMatching.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            return options;
        }

        void SetControlledChanged(StatusUserOptions userOptions)
        {
            userOptions.statusOptions |= WorkspaceStatusOptions.FindAllControlledChanges;
        }

        void SetAllChangedAndPrivatesOptions(StatusUserOptions userOptions)
        {
            userOptions.statusOptions |=
                  WorkspaceStatusOptions.FindChanged
                | WorkspaceStatusOptions.FindCheckouts
                | WorkspaceStatusOptions.FindAdded
                | WorkspaceStatusOptions.FindPrivates
                | WorkspaceStatusOptions.FindDeleted
                | WorkspaceStatusOptions.FindLocallyDeleted
                | WorkspaceStatusOptions.FindMoved
                | WorkspaceStatusOptions.CalculateLocalMoves
                | WorkspaceStatusOptions.FindCopied
                | WorkspaceStatusOptions.FindReplaced;
        }

        /// <summary>
        /// Each option only adds flags, never clears one. --hiddenchanged also implies FindChanged.
        /// </summary>
        void SetIndividualOptions(StatusUserOptions userOptions,
            CommandLineArguments cla)
        {
            if (cla["--added"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindAdded;

            if (cla["--checkout"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCheckouts;

            if (cla["--copied"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindCopied;

            if (cla["--replaced"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindReplaced;

            if (cla["--deleted"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindDeleted;

            if (cla["--moved"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindMoved;

            if (cla["--localdeleted"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindLocallyDeleted;

            if (cla["--localmoved"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.CalculateLocalMoves;

            if (cla["--private"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindPrivates;

            if (cla["--changed"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindChanged;

            if (cla["--hiddenchanged"] != null)
            {
                userOptions.statusOptions |= WorkspaceStatusOptions.FindChanged;
                userOptions.statusOptions |= WorkspaceStatusOptions.ShowHiddenChanges;
            }

            if (cla["--ignored"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.ShowIgnored;

            if (cla["--cloaked"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.ShowCloaked;

            if (cla["--dirwithchanges"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.FindDirWithChanges;

            if (cla["--cutignored"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.CutIgnored;

            if (cla["--symlink"] != null)
                userOptions.statusOptions |= WorkspaceStatusOptions.ProcessSymlinks;
        }

        /// <summary>
        /// --hiddenchanged, --cloaked, --dirwithchanges, --cutignored and --symlink are not counted
        /// here, so with only those options the default full search still applies.
        /// </summary>
        static bool IsSearchTypeDefined(CommandLineArguments cla)
        {
            if (cla["--controlledchanged"] != null)
                return true;
            if (cla["--added"] != null)
                return true;
            if (cla["--checkout"] != null)
                return true;
            if (cla["--copied"] != null)
                return true;
            if (cla["--replaced"] != null)
                return true;
            if (cla["--deleted"] != null)
                return true;
            if (cla["--moved"] != null)
                return true;
            if (cla["--localdeleted"] != null)
                return true;
            if (cla["--localmoved"] != null)
                return true;
            if (cla["--private"] != null)
                return true;
            if (cla["--changed"] != null)
                return true;
            if (cla["--ignored"] != null)
                return true;

            return false;
        }

        bool IsWorkspaceSpec(string arg)
        {
            // A case-sensitive prefix test. A path that merely contains wk: further in is treated
            // as a path.
            return arg.StartsWith("wk:");
        }

        WorkspaceInfo GetWorkspaceInfo(string arg)
        {
            IWorkspaceHandler workspaceHandler = CmConnection.Get().GetWorkspaceHandler();
            return GetWorkspaceFromArgument(workspaceHandler, arg);
        }

        /// <summary>
        /// Returns the negated working object when the mode code is "SH" and the object parses as a
        /// long, so "12" gives -12. Otherwise it returns int.MaxValue, which Execute tests as the
        /// "not found" marker.
        /// </summary>
        static long GetShelveset(WorkspaceConfigurationCalculator wkConfigCalculator)
        {
            long iSelectorBranchId;
            if(wkConfigCalculator.GetWorkingModeCode() == "SH" &&
               long.TryParse(wkConfigCalculator.GetWorkingObject(), out iSelectorBranchId))
            { 
                return -(iSelectorBranchId);
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Finds the working branch from the mount point of the workspace root, then asks the
        /// repository server for the last changeset on that branch. A missing branch or changeset
        /// gives -1.
        /// </summary>
        static long GetHeadChangeset(WorkspaceInfo wkInfo, RepositoryInfo repInfo)
        {
            IWorkspaceTreeHandler workspaceTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            MountPointWithPath mount = workspaceTreeHandler.GetMountPointFromPath(wkInfo.ClientPath);
            BranchInfo branchInfo = WorkingBranchCalculator.GetWorkingBranch(wkInfo, mount);

            if (branchInfo == null)
                return -1;

            ChangesetInfo changesetInfo = CmConnection.Get().GetItemHandler(
                repInfo.Server).GetLastChangesetOnBranch(repInfo.Id,
                branchInfo.Id);

            if (changesetInfo == null)
                return -1;

            return changesetInfo.ChangesetId;
        }

        /// <summary>
        /// True only for whole-workspace runs with all ten search flags on. Extra flags such as
        /// ShowIgnored don't change the result.
        /// </summary>
        static bool MatchAllChangesAndPrivates(StatusUserOptions userOptions)
        {
            if (!userOptions.bFullWkChanges)
                return false;

            return AreAllSet(userOptions.statusOptions,
                      WorkspaceStatusOptions.FindChanged
                    | WorkspaceStatusOptions.FindCheckouts
                    | WorkspaceStatusOptions.FindAdded
                    | WorkspaceStatusOptions.FindPrivates
                    | WorkspaceStatusOptions.FindDeleted
                    | WorkspaceStatusOptions.FindLocallyDeleted
                    | WorkspaceStatusOptions.FindMoved
                    | WorkspaceStatusOptions.CalculateLocalMoves
                    | WorkspaceStatusOptions.FindCopied
                    | WorkspaceStatusOptions.FindReplaced);
        }

        /// <summary>
        /// True when every bit of matchTo is set in options. For example, FindChanged|FindAdded
        /// tested against options holding only FindChanged gives false.
        /// </summary>
        static bool AreAllSet(WorkspaceStatusOptions options, WorkspaceStatusOptions matchTo)
        {
           return (options & matchTo) == matchTo;
        }

        /// <summary>
        /// The parsed command line, filled once by GetUserOptions and then only read by Execute and
        /// the printer helpers.
        /// </summary>
        class StatusUserOptions
        {
            internal bool bSelector = false;
            internal bool bNoStatus = false;
            internal bool bNoChanges = false;
            internal bool bFullWkChanges = false;
            internal bool bNoMergesInfo = false;
            internal bool bShortOutputFormat = false;
            internal bool bForceWkRootRelativePrinting = false;
            internal bool bForceFullPathsPrinting = false;
            internal bool bPrintWkConfig = false;
            internal bool bWithChangelists = false;
            /// <summary>
            /// True unless --noheaders is given.
            /// </summary>
            internal bool bPrintHeadersInLegacyFormat = true;
            internal WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.None;
            internal string showGivenChangelist = null;
            /// <summary>
            /// Null for whole-workspace runs, or the user's path argument otherwise.
            /// </summary>
            internal string path;

            internal WorkspaceInfo wkInfo;

            internal MovedMatchingOptions matchingOptions;

            internal bool bNewHeader = false;
            internal bool bHead = false;
            internal bool bLegacyTableFormat = false;
            internal bool bPrettyFormat = false;

            internal XmlOutputConfig xmlConfig = null;
        }

        const WorkspaceStatusOptions ALL_CHANGES_AND_PRIVATES =
                  WorkspaceStatusOptions.FindChanged
                | WorkspaceStatusOptions.FindCheckouts
                | WorkspaceStatusOptions.FindAdded
                | WorkspaceStatusOptions.FindPrivates
                | WorkspaceStatusOptions.FindDeleted
                | WorkspaceStatusOptions.FindLocallyDeleted
                | WorkspaceStatusOptions.FindMoved
                | WorkspaceStatusOptions.CalculateLocalMoves
                | WorkspaceStatusOptions.FindCopied
                | WorkspaceStatusOptions.FindReplaced;
    }
}
