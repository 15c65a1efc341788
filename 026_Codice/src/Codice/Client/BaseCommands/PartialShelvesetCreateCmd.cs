/*
 * Creates a shelve from selected workspace paths. After checking the options, it reads the flags
 * and paths and resolves the workspace from the first path. It then applies local changes through
 * PartialCheckinCmdImpl.ApplyChanged and runs a partial checkin through the same object, printing
 * the results and the created shelve spec. Errors from the apply-changed step and from the checkin
 * are merged into one list before printing. Checkin conflicts are solved and reported with exit
 * code 1; the too-many-ignored-errors failure prints the collected errors and is rethrown.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.Commands;
using Codice.Client.Common;

using Codice.Client.GameUI.Checkin;

namespace Codice.Client.BaseCommands
{
    class PartialShelvesetCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_PARTIAL_SHELVESET_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_PARTIAL_SHELVESET_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // These fixed flags are accepted in addition to the apply-local-changes and
            // machine-readable options added below.
            List<string> options = new List<string>
            {
                "--applychanged",
                "--silent",
                "--ignorefailed",
                "--symlink",
            };

            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            string message;
            if (!CheckCommandOptions.Check(cla, options, out message))
            {
                notifier.NotifyError(message);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // This is read before any output so that the shelve spec below is printed according to
            // mbMachineReadable.
            ReadMachineReadableOptions(cla);

            bool bSilentMode = cla["--silent"] != null;
            bool bIgnoreFailed = cla["--ignorefailed"] != null;
            bool bCommitSymlinks = cla["--symlink"] != null;
            string comment = GetComment(cla);

            bool isApplyChangedSpecified;
            List<string> paths = PartialCheckinArguments.ReadPathsFromArguments(
                cla, bCommitSymlinks, out isApplyChangedSpecified);

            ApplyLocalChangesOptions applyChangedOptions =
                ApplyLocalChangesOptionsFromArguments.Get(
                    isApplyChangedSpecified, bCommitSymlinks, cla);

            // The workspace is resolved from the first path only.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(paths[0], true);

            var cmd = new PartialCheckinCmdImpl(notifier, wkInfo);

            List<ItemError> moveAndDeleteErrors;
            // A failed apply-changed step ends the command with 1 before any progress starts or
            // any checkin runs.
            if (!cmd.ApplyChanged(
                applyChangedOptions, paths, out moveAndDeleteErrors))
                return 1;

            PrintCheckinProgress progress = new PrintCheckinProgress();

            List<ItemError> errors = null;
            try
            {
                // Silent mode skips both the start message and the progress display; the result
                // printing below is skipped too.
                if (!bSilentMode)
                {
                    NotifyRawMessage(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.CmdMessageProceedShelveset),
                        "SHELVE_START");

                    progress.Start(CheckinUploadProgressRenderBuilder.BuildCheckinUploadProgressRender(),
                        cmd, this, BaseConsoleCmd.IsOutputRedirected, wkInfo.ClientPath);
                }

                CheckinTree checkinResult = cmd.PartialCheckin(
                    paths,
                    comment,
                    true,
                    bIgnoreFailed,
                    true,
                    out errors);
                if (checkinResult != null &&
                    !bSilentMode)
                {
                    CheckinNodePrinter printer = new CheckinNodePrinter(notifier);
                    printer.PrintResults(
                        checkinResult.HeadChgTree, wkInfo);
                }

                // The shelve spec uses the negated CreatedChangesetId. An id of -12 in repository
                // r on server s prints sh:12@r@s.
                if (checkinResult != null)
                    PrintCreatedChangesetOrShelve.Print(
                        checkinResult,
                        BaseCommandsLocalization.Name.CreatedShelveNumber,
                        "SHELVE",
                        ci => string.Format("sh:{0}@{1}@{2}",
                            -ci.CreatedChangesetId,
                            ci.RepInfo.Name,
                            ci.RepInfo.Server),
                        mbMachineReadable,
                        this);

                // errors stays null if PartialCheckin throws before assigning it, hence the null
                // checks here and in the catch block.
                if (errors != null)
                    moveAndDeleteErrors.AddRange(errors);

                PrintCheckinIgnoredErrors.Print(
                    notifier, moveAndDeleteErrors, wkInfo);

                return 0;
            }
            catch (CheckinConflictsException ex)
            {
                progress.Stop();
                SolveCheckinConflicts.Solve(notifier, wkInfo, ex);
                return 1;
            }
            catch (CmClientException objEx)
            {
                progress.Stop();
                // Any other client error is rethrown at once, without printing the ignored errors.
                if (objEx.KeyMessage != "CHECKIN_TOO_MANY_IGNORED_ERRORS")
                    throw;

                if (errors != null)
                    moveAndDeleteErrors.AddRange(errors);

                PrintCheckinIgnoredErrors.Print(
                    notifier, moveAndDeleteErrors, wkInfo);

                throw;
            }
            finally
            {
                // Stopping the progress display here covers every exit path, including the
                // rethrows.
                progress.Stop();
            }
        }
    }
}
