/*
 * Console command that applies a partial configuration of paths to the current workspace. Execute
 * validates the options and reads "+path" and "-path" arguments through ReadPaths. With
 * --restorefulldirs it only restores fully checked directories and returns; otherwise it runs
 * PartialConfigure. Unless --silent is given, a one-second timer reports progress from the impl's
 * Progress property while configuring, and the finally block stops the timer and detaches its
 * handler. Timer_Tick reads mPartialConfigureCmdImpl, so the timer must start only after that
 * field is set.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using log4net;

namespace Codice.Client.BaseCommands
{
    public class PartialConfigureCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_CONFIGURE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_CONFIGURE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_CONFIGURE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            List<string> AcceptedArgs = new List<string>
            {
                "--silent",
                "--ignorefailed",
                "--ignorecase",
                "--restorefulldirs"
            };

            KnownCommandOptions.MachineReadable.Add(AcceptedArgs);

            string invalidArgument;
            if (!CheckCommandOptions.Check(cla, AcceptedArgs, out invalidArgument))
            {
                cmdNotifier.NotifyError(invalidArgument);
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            mWkInfo = GetCurrentWorkspace(true);

            mbSilent = cla["--silent"] != null;
            bool bIgnoreFailed = cla["--ignorefailed"] != null;
            bool bIgnoreCase = cla["--ignorecase"] != null;
            bool bRestoreFullDirs = cla["--restorefulldirs"] != null;

            ReadMachineReadableOptions(cla);

            // The timer exists only when not silent, and every later use of it checks mbSilent
            // first.
            if (!mbSilent)
            {
                mTimer = new Timer();
                mTimer.Interval = 1000;
                mTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);
            }

            try
            {
                List<ConfiguredPath> paths = ReadPaths(cla);

                // With no paths the command prints the usage and exits with 1; the finally block
                // still stops the timer, which was created but never started.
                if (paths.Count == 0)
                {
                    cmdNotifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                // Returns before the impl is created and before the timer starts, so no progress
                // ticks happen on this path.
                if (bRestoreFullDirs)
                {
                    PartialConfigureCmdImpl.RestoreFullDirectories(mWkInfo, paths, bIgnoreCase);
                    return 0;
                }

                if (!mbSilent)
                {
                    string messageUpdatingWorkspace =
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdatingWorkspace);

                    NotifyRawMessage(
                        messageUpdatingWorkspace,
                        new object[] { "STAGE", messageUpdatingWorkspace});
                }

                mPartialConfigureCmdImpl = new PartialConfigureCmdImpl(cmdNotifier);

                // Started only after mPartialConfigureCmdImpl is assigned, because each tick reads
                // its Progress.
                if (!mbSilent)
                    mTimer.Start();

                mPartialConfigureCmdImpl.PartialConfigure(
                    mWkInfo,
                    bIgnoreCase,
                    paths,
                    bIgnoreFailed);

                return 0;
            }
            finally
            {
                if (!mbSilent)
                {
                    mTimer.Stop();
                    // Removing a new handler instance detaches the original one, because delegates
                    // for the same target and method compare equal.
                    mTimer.Elapsed -= new ElapsedEventHandler(Timer_Tick);
                }
            }
        }

        internal static List<ConfiguredPath> ReadPaths(Codice.Client.Common.CommandLineArguments cla)
        {
            List<ConfiguredPath> retPaths = new List<ConfiguredPath>();

            string path;
            // Reads and consumes the remaining arguments one by one until none are left.
            while ((path = cla.ReadArgument()) != null)
            {
                // "all", in any letter case, discards the paths read so far and ignores any later
                // arguments. It returns "/" unchecked followed by "/" checked.
                if (string.Compare(path, "all", true) == 0)
                {
                    retPaths.Clear();
                    retPaths.Add(new ConfiguredPath("/", false));
                    retPaths.Add(new ConfiguredPath("/", true));
                    return retPaths;
                }

                // The first character gives the state and the rest is the path: "+/src/lib" yields
                // checked "/src/lib", and "-/doc" yields unchecked "/doc".
                bool bMakePartial = IsChecked(path[0]);
                string cmPath = path.Remove(0, 1);
                // After the sign, the path must be absolute; "+src" is rejected with a format
                // error.
                if (!cmPath.StartsWith('/'.ToString()))
                {
                    throw new CmClientException(
                        "ERROR_PARTIAL_CONFIGURE_WRONG_FORMAT");
                }

                retPaths.Add(new ConfiguredPath(cmPath, bMakePartial));
            }

            return retPaths;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs alongside
        /// PartialConfigure and reads its progress while it changes.
        /// </summary>
        void Timer_Tick(Object sender, EventArgs e)
        {
            UpdateProgress progress = mPartialConfigureCmdImpl.Progress;

            string progressString = UpdateProgressRender.GetProgressString(progress);
            // Without a current file only the stage text is shown; otherwise the file's repository
            // path is appended, as in "stage - /src/a.cs".
            if (string.IsNullOrEmpty(progress.CurrentFile))
            {
                NotifyRawMessage(
                    progressString, new object[] { "STAGE", progressString});
                return;
            }

            string currentCmPath = WorkspacePath.CmPathFromWorkspacePath(
                progress.CurrentFile, mWkInfo.ClientPath);

            NotifyRawMessage(
                string.Format("{0} - {1}", progressString, currentCmPath),
                new object[] { "STAGE", progressString, currentCmPath});
        }

        /// <summary>
        /// Only '+' and '-' are valid; any other first character raises the same format error as a
        /// relative path.
        /// </summary>
        static bool IsChecked(char value)
        {
            if (value == '+')
                return true;

            if(value == '-')
                return false;

            throw new CmClientException(
                "ERROR_PARTIAL_CONFIGURE_WRONG_FORMAT");
        }

        bool mbSilent;
        WorkspaceInfo mWkInfo;

        Timer mTimer;

        PartialConfigureCmdImpl mPartialConfigureCmdImpl;
    }
}
