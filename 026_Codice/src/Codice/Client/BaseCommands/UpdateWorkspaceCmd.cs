/*
 * Runs the console update command: it checks options, resolves a workspace from the one optional
 * path argument, and then takes one of two routes. If a workspace was found and either --last is
 * given or the path is the workspace root without --changeset, it updates to the latest in the
 * current branch. Otherwise it checks pending changes, may add UpdateCloaked, and hands the path
 * to an UpdateLauncher, which gets a selector rewritten to the requested changeset. Either route
 * runs directly or inside a CmThreadWaiter while the console draws progress. Execute stores the
 * silent flag in mbIsSilent, and NotifyMessage reads it; exit codes are 0, 1 or
 * MERGE_NEEDED_ERROR_CODE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Merge;

using Codice.Utils;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Config;

namespace Codice.Client.BaseCommands
{
    public class UpdateWorkspaceCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UPDATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UPDATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UPDATE");
        }

        /// <summary>
        /// Once Execute has read the silent flag into mbIsSilent, every message is dropped; before
        /// that, messages pass through to the base notifier.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            if (mbIsSilent)
                return;

            base.NotifyMessage(msg, isMachineReadable);
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string error;

            // Options are validated before any argument is read, so an unrecognized flag fails
            // with the reason, the usage text and exit code 1.
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string path = cla.ReadArgument();
            // Only one positional argument is accepted; a second one prints the usage and returns
            // 1.
            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SetMachineReadableSeparators(START_SEPARATOR, FIELD_SEPARATOR, END_SEPARATOR);
            ReadMachineReadableOptions(cla);

            UpdateFlags updateFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(cla);

            // Kept in a field because this command is itself the notifier handed to the update
            // code, and NotifyMessage must know whether to mute output.
            mbIsSilent = UpdateFlagsReader.IsSilent(updateFlags);

            bool bSwitchToLastFlag = cla["--last"] != null;

            WorkspaceInfo wkInfo = null;

            // With no path, the current workspace's root becomes the path, so IsWkRoot is true and
            // the latest-in-branch route follows unless --changeset is set. An explicit path is
            // made absolute and may match no workspace, which leaves wkInfo null for now.
            if (string.IsNullOrEmpty(path))
            {
                wkInfo = GetCurrentWorkspace(true);
                path = wkInfo.ClientPath;
            }
            else
            {
                path = Path.GetFullPath(path);
                wkInfo = GetWorkspaceFromPath(path, false);
            }

            bool bIsWkRoot = IsWkRoot(path, wkInfo);

            IBaseCommands baseCommands = BuildBaseCommands();

            bool bMustShowProgress = MustShowProgressBar(
                cla, IsOutputRedirected, updateFlags);

            // Examples: a bare update inside a workspace takes this route; an update of a
            // subfolder takes it only with --last; --changeset blocks it unless --last is also
            // given.
            if (wkInfo != null && (bSwitchToLastFlag || CanSwitchToLast(cla, bIsWkRoot)))
            {
                // Without a progress bar, errors are not reported again here; only the exit code
                // is derived from the result.
                if (!bMustShowProgress)
                {
                    IUpdateResult updateResult = UpdateToLastInCurrentBranch(
                        notifier, cla, baseCommands, 
                        wkInfo, updateFlags);

                    return updateResult.HasErrors() ? 1 : 0;
                }

                // This route reports through an UpdateNotifier instead of this command, so on
                // errors the result is passed to this notifier afterwards.
                IUpdateResult result = UpdateToLastInCurrentBranchWithProgress(
                    cla, baseCommands, wkInfo, updateFlags);

                if (!result.HasErrors())
                    return 0;

                NotifyUpdate.Result(notifier, result);
                return 1;
            }

            // The console questioners are told whether the skip-interactive options ask to ignore
            // the pending-changes warning or all questions.
            IContinueWithPendingChangesQuestioner pendingChangesQuestioner =
                new CliContinueWithPendingQuestioner(
                    GetConsolePrinter(),
                    GetConsoleReader(),
                    KnownCommandOptions.SkipInterative.IsIgnorePendingChangesWarningSet(cla));

            IShelvePendingChangesQuestioner shelveQuestioner =
                new CliShelvePendingChangesQuestioner(
                    GetConsolePrinter(), GetConsoleReader(),
                    KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla));

            IShelveBeforeSwitchOperations shelveOperations = new CliShelveBeforeSwitchOperations(notifier);

            // The path returned by Platform.GetSymLinkPath is used for the pending-changes check,
            // the workspace lookup and the update itself.
            path = Platform.GetSymLinkPath(path);

            // A false answer ends the command with exit code 0, not an error code.
            if (!PendingChangesAllowsUpdate(
                    path, updateFlags, pendingChangesQuestioner, 
                    shelveQuestioner, shelveOperations, baseCommands))
                return 0;

            // The lookup is repeated only when the path matched no workspace earlier, and this
            // time it follows whether the flags ask for a single-workspace update.
            if (wkInfo == null)
                wkInfo = GetWorkspaceFromPathBasedOnUpdateType(path, updateFlags);

            // Switching to a given changeset is refused by throwing, not by returning an exit
            // code, when the workspace has a changes tree.
            if (wkInfo != null && cla["--changeset"] != null && 
                BaseCommandsImpl.GetChangesTree(wkInfo) != null)
            {
                throw new PendingChangesException("CANNOT_SWITCH_WITH_PENDING_CHANGES");
            }

            if (wkInfo != null)
            {
                // Cloaking is tested on the target path rather than the workspace root, so an
                // explicit update of a cloaked subfolder adds UpdateCloaked to the flags.
                WkCloakedFilesFilter cloakedFilter = WkCloakedFilesFilter.CreateForWorkspace(
                    GlobalConfig.Instance, wkInfo.ClientPath, true);

                if (cloakedFilter.IsCloaked(path))
                    updateFlags |= UpdateFlags.UpdateCloaked;
            }

            IUpdateResult result2 = bMustShowProgress ? 
                LaunchUpdateWithProgress(wkInfo, path, updateFlags, cla) : 
                LaunchUpdate(notifier, wkInfo, path, updateFlags, cla);

            // LaunchUpdate returns null after catching one of the two incoming-changes errors, and
            // null is mapped here to exit code 2.
            if (result2 == null)
                return MERGE_NEEDED_ERROR_CODE;

            if (!bMustShowProgress)
                return result2.HasErrors() ? 1 : 0;

            if (!result2.HasErrors())
                return 0;

            NotifyUpdate.Result(notifier, result2);
            return 1;
        }

        /// <summary>
        /// A requested --changeset forces the launcher route; otherwise the latest-in-branch route
        /// applies only when the path is the workspace root.
        /// </summary>
        static bool CanSwitchToLast(CommandLineArguments cla, bool isWkRoot)
        {
            if (cla["--changeset"] != null)
                return false;

            return isWkRoot;
        }

        /// <summary>
        /// Without a workspace the answer is false; otherwise PathHelper.IsSamePath decides, so the
        /// root itself gives true and any subfolder gives false.
        /// </summary>
        static bool IsWkRoot(string path, WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return false;

            return PathHelper.IsSamePath(path, wkInfo.ClientPath);
        }

        /// <summary>
        /// The first delegate runs the update and stores its result in the captured local. The
        /// second redraws progress from the shared UpdateNotifier and rethrows any exception the
        /// waiter recorded. The third ends the drawing.
        /// </summary>
        IUpdateResult UpdateToLastInCurrentBranchWithProgress(
            CommandLineArguments cla, IBaseCommands baseCommands,
            WorkspaceInfo wkInfo, UpdateFlags updFlags)
        {
            IUpdateResult result = null;

            UpdateNotifier updateNotifier = new UpdateNotifier();

            CmThreadWaiter waiter = new CmThreadWaiter();

            waiter.Execute(
                delegate {
                    result = UpdateToLastInCurrentBranch(
                        updateNotifier, cla, baseCommands, wkInfo, updFlags);
                },
                delegate {
                    ConsoleProgressDrawer.UpdateProgress(wkInfo.ClientPath,
                        updateNotifier);

                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate {
                    ConsoleProgressDrawer.EndProgress(wkInfo.ClientPath,
                        updateNotifier);
                });

            return result;
        }

        /// <summary>
        /// Both update routes build the format string, the XML output config and the merge
        /// controller from the same arguments; only the notifier differs, either this command or an
        /// UpdateNotifier.
        /// </summary>
        IUpdateResult UpdateToLastInCurrentBranch(
            ICmdNotifier notifier, CommandLineArguments cla, 
            IBaseCommands baseCommands, WorkspaceInfo wkInfo, UpdateFlags updFlags)
        {
            return baseCommands.UpdateToLatest(
                wkInfo,
                GetFormatString(cla),
                GetXmlOutputConfig(cla),
                updFlags,
                GetMergeController(cla, notifier),
                notifier);
        }

        /// <summary>
        /// Uses the same waiter pattern as UpdateToLastInCurrentBranchWithProgress, but wkInfo may
        /// be null here, so the progress drawer gets an empty workspace path instead.
        /// </summary>
        IUpdateResult LaunchUpdateWithProgress(
            WorkspaceInfo wkInfo, string path, 
            UpdateFlags flags, CommandLineArguments cla)
        {
            IUpdateResult result = null;

            UpdateNotifier updateNotifier = new UpdateNotifier();

            string wkPath = wkInfo == null ? string.Empty : wkInfo.ClientPath;

            CmThreadWaiter waiter = new CmThreadWaiter();

            waiter.Execute(
                delegate {
                    result = LaunchUpdate(
                        updateNotifier, wkInfo, path, flags, cla);
                },
                delegate {
                    ConsoleProgressDrawer.UpdateProgress(wkPath,
                        updateNotifier);

                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate {
                    ConsoleProgressDrawer.EndProgress(wkPath,
                        updateNotifier);
                });

            return result;
        }

        /// <summary>
        /// GetSelector returns null unless --changeset has a value; in that case the launcher
        /// receives the current selector rewritten to that changeset.
        /// </summary>
        IUpdateResult LaunchUpdate(
            ICmdNotifier notifier, WorkspaceInfo wkInfo, string path, 
            UpdateFlags flags, CommandLineArguments cla)
        {
            UpdateLauncher updateLauncher = new UpdateLauncher(
                wkInfo, flags, notifier);

            try
            {
                return updateLauncher.Launch(path, 
                    GetFormatString(cla),
                    GetXmlOutputConfig(cla),
                    GetMergeController(cla, notifier), 
                    GetSelector(path, cla));
            }
            catch (CmClientException ex)
            {
                // Only these two incoming-changes keys become a reported error with a null result;
                // any other client exception propagates unchanged.
                if (ex.KeyMessage != "INCOMING_CHANGES_DONT_MERGE" && 
                    ex.KeyMessage != "INCOMING_CHANGES_CANNOT_CALCULATE_MERGE")
                    throw;

                NotifyError(notifier, GetErrorFormatString(cla), ex);
                return null;
            }
        }

        /// <summary>
        /// When an error format exists, it is filled with the exception message as argument 0 and
        /// MERGE_NEEDED_ERROR_CODE (2) as argument 1; otherwise the bare message is printed.
        /// </summary>
        static void NotifyError(ICmdNotifier notifier, string errorFormat, Exception ex)
        {
            if (errorFormat == null)
            {
                notifier.NotifyError(ex.Message);
                return;
            }

            notifier.NotifyError(string.Format(
                errorFormat, ex.Message, MERGE_NEEDED_ERROR_CODE));
        }

        /// <summary>
        /// Merging during the update is allowed unless --dontmerge is present, and that flag is
        /// passed on to IncomingChangesCmd when a merge runs.
        /// </summary>
        IRunMergeDuringUpdate GetMergeController(CommandLineArguments cla, ICmdNotifier notifier)
        {
            return new UpdateCmdMergeController(
                notifier, GetConsoleReader(), cla["--dontmerge"] == null);
        }

        WorkspaceInfo GetWorkspaceFromPathBasedOnUpdateType(string path, UpdateFlags flags)
        {
            bool bIsSingleWorkspaceUpdate = UpdateFlagsReader.IsSingleWorkspaceUpdate(flags);

            return GetWorkspaceFromPath(path, bIsSingleWorkspaceUpdate);
        }

        /// <summary>
        /// An empty --changeset value counts as none, so the launcher gets a null selector.
        /// </summary>
        WorkspaceSelector GetSelector(string path, CommandLineArguments cla)
        {
            string cs = cla["--changeset"];

            if (string.IsNullOrEmpty(cs))
                return null;

            return GetSelector(path, cs);
        }

        /// <summary>
        /// Loads the workspace's current selector, parses the changeset spec against the path's
        /// repository, and confirms that the changeset and its branch exist, throwing if they
        /// don't. Each item of every repository selector naming the same repository gets the
        /// changeset number: for example, --changeset 42 sets each matching branch.changeset to
        /// "42". If no item matches, CHANGET_NOT_LOAD_ON_CONF is thrown.
        /// </summary>
        WorkspaceSelector GetSelector(string path, string cs)
        {
            WorkspaceSelector result = GetCurrentSelector(path);

            RepositoryInfo rep = GetRepositoryFromPath(path);
            ChangesetSpec changesetSpec = GetChangesetSpec(rep, cs);
            GetChangesetBranch(rep, changesetSpec);

            bool bChangesetLoaded = false;

            foreach (RepositorySelector sel in result.Selectors)
            {
                if (!IsSameRepository(sel.name, changesetSpec.repSpec))
                    continue;

                foreach (ItemSelector workItem in sel.items)
                {
                    // just update the changeset number
                    // all the changesets should be in sync
                    workItem.branch.changeset = changesetSpec.csNumber.ToString();

                    bChangesetLoaded = true;
                }
            }

            if(!bChangesetLoaded)
                throw new CmClientException(
                    "CHANGET_NOT_LOAD_ON_CONF", changesetSpec.csNumber);

            return result;
        }

        /// <summary>
        /// Throws MSG_NO_SELECTOR with the workspace path when the selector handler returns no
        /// selector.
        /// </summary>
        WorkspaceSelector GetCurrentSelector(string path)
        {
            WorkspaceInfo workspaceInfo = GetWorkspaceFromPath(path);

            ISelectorHandler selectorHandler = 
                CmConnection.Get().GetSelectorHandler();

            WorkspaceSelector currentSelector =
                selectorHandler.GetSelector(workspaceInfo, false);

            if (currentSelector == null)
            {
                throw new CmException(
                    "MSG_NO_SELECTOR", workspaceInfo.ClientPath);
            }

            return currentSelector;
        }

        /// <summary>
        /// Parses cs relative to defaultRep; a null spec is passed to ExceptIncorrectSpec before
        /// returning.
        /// </summary>
        static ChangesetSpec GetChangesetSpec(
            RepositoryInfo defaultRep, string cs)
        {
            SpecGenerator specGenerator = new SpecGenerator(defaultRep);

            ChangesetSpec result = specGenerator.GenChangesetSpec(false, cs);
            if (result == null)
                specGenerator.ExceptIncorrectSpec(cs);

            return result;
        }

        /// <summary>
        /// Throws CHANGESET_DOESNTEXIST when the spec does not resolve to a ChangesetInfo, and
        /// BR_NOT_FOUND when the changeset's branch cannot be read from the spec's server.
        /// </summary>
        static BranchInfo GetChangesetBranch(
            RepositoryInfo defaultRep, ChangesetSpec spec)
        {
            SpecResolver specResolver = new SpecResolver(defaultRep);

            ChangesetInfo changesetInfo = specResolver.GetObjectInfoFromSpec(
                spec) as ChangesetInfo;

            if(changesetInfo == null)
            {
                throw new CmException("CHANGESET_DOESNTEXIST",
                    spec.csNumber);
            }

            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(spec.repSpec.Server);

            BranchInfo changesetBranch = branchHandler.GetBranchInfo(
                changesetInfo.RepId, changesetInfo.BranchId);

            if (changesetBranch == null)
            {
                throw new CmException("BR_NOT_FOUND", changesetInfo.BranchId);
            }

            return changesetBranch;
        }

        static string GetErrorFormatString(CommandLineArguments cla)
        {
            return FormatString.GetInfoFormatString(
                cla["--errorformat"], null, new object[] { "message", "code" });
        }

        static string GetFormatString(CommandLineArguments cla)
        {
            return FormatString.GetInfoFormatString(
                cla["--format"], null,
                new object[] { "path", DateTime.Now, "owner", "changeset" });
        }

        /// <summary>
        /// For a single-workspace update, only the workspace at path is asked. Otherwise each
        /// listed workspace for which PathHelper.IsContainedOn(root, path) holds is checked, and
        /// the first refusal returns false. A null workspace list allows the update.
        /// </summary>
        bool PendingChangesAllowsUpdate(
            string path, UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IBaseCommands baseCommands)
        {
            if (UpdateFlagsReader.IsSingleWorkspaceUpdate(updFlags))
            {
                return baseCommands.PendingChangesAllowsUpdate(
                    GetWorkspaceFromPath(path), updFlags, questioner,
                    shelveQuestioner, shelveOperations,
                    null);
            }

            WorkspaceInfo[] wkInfos = baseCommands.GetWorkspaceList();
            if (wkInfos == null)
                return true;

            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (!PathHelper.IsContainedOn(wkInfo.ClientPath, path))
                    continue;

                if (!baseCommands.PendingChangesAllowsUpdate(
                    wkInfo, updFlags, questioner,
                    shelveQuestioner, shelveOperations,
                    null))
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Only the update, machine-readable and skip-interactive option sets are accepted; any
        /// other option fails CheckCommandOptions in Execute.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>();
            KnownCommandOptions.Update.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);
            KnownCommandOptions.SkipInterative.Add(options);
            return options;
        }

        internal static readonly string START_SEPARATOR = "<";
        internal static readonly string FIELD_SEPARATOR = ":";
        internal static readonly string END_SEPARATOR = ">";

        /// <summary>
        /// Exit code for an update stopped by incoming changes that need a merge; NotifyError also
        /// fills it into --errorformat.
        /// </summary>
        private const int MERGE_NEEDED_ERROR_CODE = 2;

        bool mbIsSilent;

        /// <summary>
        /// Merge callback for the update: it runs IncomingChangesCmd from the given merge source
        /// with default resolution options, the console reader and the --dontmerge decision.
        /// </summary>
        class UpdateCmdMergeController : IRunMergeDuringUpdate
        {
            internal UpdateCmdMergeController(
                ICmdNotifier notifier, IConsoleReader reader, bool bIsMergeAllowed)
            {
                mNotifier = notifier;
                mReader = reader;
                mbIsMergeAllowed = bIsMergeAllowed;
            }

            void IRunMergeDuringUpdate.ProcessMerge(
                WorkspaceInfo wkInfo, MergeSource mergeSource, MountPointWithPath mount)
            {
                IncomingChangesCmd.RunFromMergeSource(
                    wkInfo, mount, mergeSource, mNotifier, mReader,
                    IncomingChangesCmd.BuildDefaultResolutionOptions(),
                    mbIsMergeAllowed);
            }

            ICmdNotifier mNotifier;
            IConsoleReader mReader;
            bool mbIsMergeAllowed;
        }

        /// <summary>
        /// Silent mode and --machinereadable always suppress the bar. Otherwise
        /// --forcedetailedprogress forces it even for redirected output, and by default it shows
        /// only when output is not redirected.
        /// </summary>
        static bool MustShowProgressBar(
            CommandLineArguments cla, bool bIsOutputRedirected, UpdateFlags updateFlags)
        {
            if (UpdateFlagsReader.IsSilent(updateFlags) ||
                cla["--machinereadable"] != null)
                return false;

            if (cla["--forcedetailedprogress"] != null)
                return true;

            return !bIsOutputRedirected;
        }

        /// <summary>
        /// Repositories match only when their names are equal under case-sensitive string Equals
        /// and ServerLocator judges both servers to be the same.
        /// </summary>
        static bool IsSameRepository(
            string rep1, RepositorySpec repSpec2)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            RepositorySpec repSpec1 = specGenerator.GenRepositorySpec(
                    false, rep1);

            bool bIsSameServer = ServerLocator.Get().AreSameServer(
                repSpec1.Server, repSpec2.Server);

            if (!repSpec1.Name.Equals(repSpec2.Name))
                return false;

            return bIsSameServer;
        }
    }
}
