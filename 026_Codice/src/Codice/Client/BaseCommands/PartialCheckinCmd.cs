/*
 * Console command that checks in selected workspace paths. Execute validates the options, reads
 * the paths and flags, and first applies local changes through PartialCheckinCmdImpl.ApplyChanged.
 * It then runs PartialCheckin, showing upload progress unless --silent is given, prints the
 * resulting tree and the created changeset, and reports the errors that were ignored along the
 * way. It returns 0 on success and 1 for invalid options, a failed apply or checkin conflicts;
 * other client exceptions propagate.
 */
using System.Collections.Generic;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;
using log4net;

namespace Codice.Client.BaseCommands
{
    public class PartialCheckinCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_CHECKIN");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_CHECKIN");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_CHECKIN");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            List<string> AcceptedArgs = new List<string>
            {
                "--applychanged",
                "--keeplock",
                "--silent",
                "--ignorefailed",
                "--symlink",
                "--private"
            };

            // The accepted list is extended with the option groups for local changes and
            // machine-readable output before validation, so those options don't count as invalid.
            KnownCommandOptions.ApplyLocalChanges.Add(AcceptedArgs);
            KnownCommandOptions.MachineReadable.Add(AcceptedArgs);

            string invalidArgument;
            // On an unknown option the command reports it, prints the usage and exits with 1
            // before touching the workspace.
            if (!CheckCommandOptions.Check(cla, AcceptedArgs, out invalidArgument))
            {
                cmdNotifier.NotifyError(invalidArgument);
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            ReadMachineReadableOptions(cla);

            bool bIsSilent = cla["--silent"] != null;
            bool bIsKeepLock = cla["--keeplock"] != null;
            bool bIsIgnoreFailed = cla["--ignorefailed"] != null;
            bool bIsSymlink = cla["--symlink"] != null;
            bool bIsPrivate = cla["--private"] != null;

            string comment = GetComment(cla);
            bool allLocalChanges;
            List<string> paths = PartialCheckinArguments.ReadPathsFromArguments(
                cla,
                bIsSymlink,
                out allLocalChanges);

            ApplyLocalChangesOptions applyChangedOptions =
                    ApplyLocalChangesOptionsFromArguments.Get(allLocalChanges, bIsSymlink, cla);

            // --private adds private items to whatever change types the arguments already
            // selected.
            if(bIsPrivate)
                applyChangedOptions.TypesToApply |= ChangeTypes.Private;

            // The workspace is taken from the first path, so at least one path must have been
            // read.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(paths[0], true);

            PartialCheckinCmdImpl cmdImpl =
                new PartialCheckinCmdImpl(
                    cmdNotifier,
                    wkInfo);

            List<ItemError> workspaceErrors;

            // Errors from this step are kept and merged with the checkin errors before printing.
            if (!cmdImpl.ApplyChanged(applyChangedOptions, paths, out workspaceErrors))
                return 1;

            PrintCheckinProgress printProgress = new PrintCheckinProgress();

            List<ItemError> checkinTreeErrors = null;
            try
            {
                // In silent mode neither the start message nor the progress renderer is shown.
                if (!bIsSilent)
                {
                    cmdNotifier.NotifyRawMessage(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.CmdMessageProceedCheckin),
                        new object[] { "CI_START" });

                    printProgress.Start(
                        CheckinUploadProgressRenderBuilder.BuildCheckinUploadProgressRender(),
                        cmdImpl,
                        this,
                        IsOutputRedirected,
                        wkInfo.ClientPath);
                }

                CheckinTree checkinTree = cmdImpl.PartialCheckin(
                    paths,
                    comment,
                    bIsKeepLock,
                    bIsIgnoreFailed,
                    false,
                    out checkinTreeErrors);

                // --silent hides only the per-node result listing. The created changeset is still
                // printed, in machine-readable form as cs:id@br:branch@repository@server.
                if (checkinTree != null && !bIsSilent)
                {
                    CheckinNodePrinter nodePrinter = new CheckinNodePrinter(cmdNotifier);
                    nodePrinter.PrintResults(checkinTree.HeadChgTree, wkInfo);
                }

                if (checkinTree != null)
                {
                    PrintCreatedChangesetOrShelve.Print(checkinTree,
                        BaseCommandsLocalization.Name.CreatedChangesetNumber, "CHANGESET",
                        (ci => string.Format("cs:{0}@br:{1}@{2}@{3}",
                            ci.CreatedChangesetId,
                            ci.BrInfo.BranchName, ci.RepInfo.Name, ci.RepInfo.Server)),
                        mbMachineReadable, this);
                }

                // Ignored errors from both phases are printed together.
                if (checkinTreeErrors != null)
                    workspaceErrors.AddRange(checkinTreeErrors);

                PrintCheckinIgnoredErrors.Print(this, workspaceErrors, wkInfo);
                return 0;
            }
            catch (CheckinConflictsException ex)
            {
                // Progress is stopped before conflict resolution writes output. The finally block
                // calls Stop again, so Stop runs twice on these paths.
                printProgress.Stop();

                SolveCheckinConflicts.Solve(this, wkInfo, ex);
                return 1;
            }
            catch (CmClientException ex)
            {
                printProgress.Stop();

                // Only the too-many-ignored-errors case prints the collected errors before
                // rethrowing; any other client exception is rethrown at once.
                if (ex.KeyMessage != "CHECKIN_TOO_MANY_IGNORED_ERRORS")
                    throw;

                if (checkinTreeErrors != null)
                    workspaceErrors.AddRange(checkinTreeErrors);

                PrintCheckinIgnoredErrors.Print(cmdNotifier, workspaceErrors, wkInfo);
                throw;
            }
            finally
            {
                printProgress.Stop();
            }
        }
    }
}
