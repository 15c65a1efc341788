/*
 * Runs a console partial update of the current workspace, either to the latest state or to a
 * chosen changeset, and reports progress, results and errors. Execute checks the options and works
 * out the silent, report, xml and merge flags. Unless the run is silent, it starts a progress
 * notifier that prints once a second. It then hands the update to PartialUpdateCmdImpl and
 * afterwards prints XML or a per-action report if asked. The notifier reads the same
 * UpdateProgress object that the implementation fills. A finally block stops the timer however
 * Execute exits.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Timers;

using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI;
using Codice.Client.GameUI.Update;

namespace Codice.Client.BaseCommands
{
    public class PartialUpdateCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Turns the shared UpdateProgress into console messages: stage lines while the update
        /// runs, then the action report and error lines once it has finished.
        /// </summary>
        internal class UpdateProgressNotifier
        {
            internal UpdateProgressNotifier(
                ICmdNotifier notifier, 
                UpdateProgress progress,
                string wkPath)
            {
                mNotifier = notifier;
                mProgress = progress;
                mWkPath = wkPath;
            }

            /// <summary>
            /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Tick reads
            /// mProgress while the update is still writing it.
            /// </summary>
            internal void Start()
            {
                mTimer = new Timer();
                mTimer.Interval = 1000;
                mTimer.Elapsed += Timer_Tick;
                mTimer.Start();
            }

            internal void Stop()
            {
                // Stop can be reached without a prior Start, and mTimer is still null in that
                // case.
                if (mTimer == null)
                    return;

                mTimer.Stop();
                mTimer.Elapsed -= Timer_Tick;
            }

            /// <summary>
            /// Output order is added, changed, moved, deleted, each line being a two-letter code, a
            /// space and the path, for example "AD" followed by the added path.
            /// </summary>
            internal void PrintReport(UpdateProgress updateProgress)
            {
                PrintActionList(updateProgress.AddedPaths, "AD");
                PrintActionList(updateProgress.ChangedPaths, "CH");
                PrintMoved(updateProgress.MovedPaths);
                PrintActionList(updateProgress.DeletedPaths, "DE");
            }

            /// <summary>
            /// A null or empty list prints nothing. Each error's text is sent both as the message
            /// and as its only raw argument.
            /// </summary>
            internal void PrintErrors(List<ErrorMessage> errors, ICmdNotifier notifier)
            {
                if (errors == null || errors.Count == 0)
                    return;

                foreach (ErrorMessage error in errors)
                    notifier.NotifyRawError(error.Error, "ERROR", error.Error);
            }

            /// <summary>
            /// An empty progress string means there is nothing worth printing on this tick.
            /// </summary>
            void Timer_Tick(object sender, EventArgs e)
            {
                string progressString = Codice.Client.GameUI.Update.UpdateProgressRender.GetProgressString(mProgress);

                if (string.IsNullOrEmpty(progressString))
                    return;

                // With no current file, only the stage text is sent. Otherwise the file path is
                // appended after " - " and also passed as a second raw argument.
                if (string.IsNullOrEmpty(mProgress.CurrentFile))
                {
                    mNotifier.NotifyRawMessage(
                        progressString,
                        "STAGE",
                        progressString);

                    return;
                }

                // Converts the file's local workspace path into repository path format before it
                // is shown.
                string transformedFilePath = WorkspacePath.CmPathFromWorkspacePath(mProgress.CurrentFile, mWkPath);

                mNotifier.NotifyRawMessage(
                    $"{progressString} - {transformedFilePath}",
                    "STAGE",
                    progressString,
                    transformedFilePath);
            }

            void PrintActionList(
                List<string> paths,
                string code)
            {
                foreach (string path in paths)
                {
                    mNotifier.NotifyRawMessage(
                        string.Format("{0} {1}", code, path),
                        code, path);
                }
            }

            /// <summary>
            /// Each move is printed as "MV source -&gt; destination", where the key is the source
            /// and the value is the destination.
            /// </summary>
            void PrintMoved(Dictionary<string, string> movedPaths)
            {
                foreach (string path in movedPaths.Keys)
                {
                    mNotifier.NotifyRawMessage(
                        string.Format("{0} {1} -> {2}", "MV", path, movedPaths[path]),
                        "MV", path, movedPaths[path]);
                }
            }

            readonly ICmdNotifier mNotifier;
            readonly UpdateProgress mProgress;
            /// <summary>
            /// Null until Start runs, and Stop relies on that.
            /// </summary>
            Timer mTimer;

            readonly string mWkPath;
        }

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_UPDATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_UPDATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_UPDATE");
        }

        /// <summary>
        /// Returns 0 when no error messages were collected and 1 otherwise. It also returns 1 on an
        /// unknown option, which is checked before the workspace is looked up.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;
            List<string> updateKnownOptions = new List<string>() {
                "--silent", "--report", "--changeset", "--dontmerge", "--xml" };

            KnownCommandOptions.MachineReadable.Add(updateKnownOptions);

            if (!CheckCommandOptions.Check(cla, updateKnownOptions, out string unknownOption))
            {
                cmdNotifier.NotifyError(unknownOption);
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);

            // --xml forces silent mode, and silent mode cancels --report. So --report combined
            // with --silent or --xml prints no report. Merging is on unless --dontmerge is given.
            bool printXml = ( cla["--xml"] != null);
            bool silent = (cla["--silent"] != null) || printXml;
            bool report = (cla["--report"] != null) && !silent;
            bool merge = (cla["--dontmerge"] == null);

            ReadMachineReadableOptions(cla);

            PartialUpdateCmdImpl cmdImpl = new PartialUpdateCmdImpl(cmdNotifier);

            UpdateProgressNotifier progressNotifier = new UpdateProgressNotifier(
                this, cmdImpl.Progress, wkInfo.ClientPath);

            // The stage line and timer appear only on non-silent runs. The finally block checks
            // the same condition, so Stop pairs with Start.
            if (!silent)
            {
                string stage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdatingWorkspace);

                cmdNotifier.NotifyRawMessage(
                    stage,
                    "STAGE",
                    stage);
                progressNotifier.Start();
            }

            try
            {
                List<string> itemsToUpdate = CommandLinePaths.ReadPaths(cla, false);

                List<OutOfDateItemsByMount> outOfDateItems;

                // Without --changeset the update goes to the latest state. Otherwise the changeset
                // number is parsed from the option value.
                if (cla["--changeset"] == null)
                    outOfDateItems = cmdImpl.PartialUpdate(wkInfo, itemsToUpdate, merge);
                else
                    outOfDateItems = cmdImpl.PartialUpdateToChangeset(
                        wkInfo, itemsToUpdate, GetCsetNumber(cla["--changeset"]), merge);

                // The XML output and the report are printed before any errors, so they also appear
                // for runs that end with exit code 1.
                if (printXml)
                    PrintXML(outOfDateItems, GetXmlOutputConfig(cla), wkInfo.ClientPath);

                if (report)
                    progressNotifier.PrintReport(cmdImpl.Progress);

                if (cmdImpl.Progress.ErrorMessages.Count == 0)
                    return 0;

                progressNotifier.PrintErrors(cmdImpl.Progress.ErrorMessages, cmdNotifier);

                return 1;
            }
            finally
            {
                if (!silent)
                {
                    progressNotifier.Stop();
                }
            }
        }

        /// <summary>
        /// Accepts both "cs:42" and "42", and each gives 42. A non-numeric value such as "cs:abc"
        /// makes int.Parse throw, and the timer is still stopped by Execute's finally block.
        /// </summary>
        static int GetCsetNumber(string csetString)
        {
            if (csetString.StartsWith("cs:"))
                csetString = csetString.Substring("cs:".Length);

            return int.Parse(csetString);
        }

        /// <summary>
        /// Flattens the per-mount results into one list and converts each repository path back to a
        /// local workspace path using the platform separator. Within each mount the order is added,
        /// changed, deleted, moved. Moved entries take the destination path first and the source
        /// path second.
        /// </summary>
        static UpdatedItems GetUpdatedItemsForSerialization(
            List<OutOfDateItemsByMount> outOfDateItems,
            string wkPath)
        {
            UpdatedItems updatedItems = new UpdatedItems();

            foreach (OutOfDateItemsByMount updateItems in outOfDateItems)
            {
                foreach (DiffChanged diff in updateItems.Added)
                    updatedItems.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(wkPath, diff.Path, Path.DirectorySeparatorChar), 
                        diff.RevInfo, 
                        UpdatedItem.Type.Added));

                foreach (DiffChanged diff in updateItems.Changed)
                    updatedItems.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(wkPath, diff.Path, Path.DirectorySeparatorChar),
                        diff.RevInfo, 
                        UpdatedItem.Type.Changed));

                foreach (DiffChanged diff in updateItems.Deleted)
                    updatedItems.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(wkPath, diff.Path, Path.DirectorySeparatorChar),
                        diff.RevInfo,
                        UpdatedItem.Type.Deleted));

                foreach (DiffMoved diff in updateItems.Moved)
                    updatedItems.List.Add(new UpdatedItem(
                        WorkspacePath.GetWorkspacePathFromCmPath(wkPath, diff.DstPath, Path.DirectorySeparatorChar),
                        WorkspacePath.GetWorkspacePathFromCmPath(wkPath, diff.SrcPath, Path.DirectorySeparatorChar),
                        diff.RevInfo,
                        UpdatedItem.Type.Moved));
            }

            return updatedItems;
        }

        internal static void PrintXML(
            List<OutOfDateItemsByMount> outOfDateItems,
            XmlOutputConfig xmlConfig,
            string wkPath)
        {
            // A null XML configuration writes nothing.
            if (xmlConfig == null)
                return;

            var updatedItems = GetUpdatedItemsForSerialization(outOfDateItems, wkPath);
            XmlOutputSerializer.Serialize(xmlConfig, updatedItems);
        }
    }
}
