/*
 * Console command that reports the workspace status of each path given on the command line.
 * Execute turns the options into GetStatusModifiers and a format string, and stores the format and
 * two display flags in fields. It then hands each path to a GetStatusCmdImpl built with this
 * command. DoDisplayObject formats each displayed item, an object array holding a path and a
 * Status, and chooses the revision-info layout, localized status names or numeric codes from those
 * fields. So Execute must set them before any item is shown. Timing statistics from the
 * implementation are always logged and optionally printed.
 */
using System;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class GetStatusCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETSTATUS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETSTATUS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETSTATUS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;
            // These are the options this command accepts, checked by CheckCommandOptions.Check. A
            // failed check reports its error and returns 1.
            string[] options = new string[]
                { "--format", "-R", "-r", "--recursive",
                  "--withaddinfo", "--withchangedinfo",  "--withignoredinfo",
                  "--withfullinfo", "--withrevinfo", "--stats" };

            string error;
            if (!CheckCommandOptions.Check(cla, options, out error))
            {
                cmdNotifier.NotifyError(error);
                return 1;
            }

            GetStatusModifiers modifiers = GetStatusModifiers.None;

            // Every flag below is OR-ed in, so the options combine freely.
            if (cla.IsRecursive())
                modifiers |= GetStatusModifiers.Recurse;

            if (cla["--withfullinfo"] != null)
            {
                // --withfullinfo adds not-on-disk info, which no single option enables. In that
                // case the three individual info options are not looked at.
                modifiers |=GetStatusModifiers.WithAddedInfo | 
                            GetStatusModifiers.WithChangedInfo | 
                            GetStatusModifiers.WithIgnoredInfo | 
                            GetStatusModifiers.WithNotOnDiskInfo;
            }
            else
            {
                if (cla["--withaddinfo"] != null)
                    modifiers |= GetStatusModifiers.WithAddedInfo;

                if (cla["--withchangedinfo"] != null)
                    modifiers |= GetStatusModifiers.WithChangedInfo;

                if (cla["--withignoredinfo"] != null)
                    modifiers |= GetStatusModifiers.WithIgnoredInfo;
            }

            if (cla["--withrevinfo"] != null)
            {
                modifiers |= GetStatusModifiers.WithLoadedRevisionInfo;
                // This is also kept in a field, because DoDisplayObject, not the modifiers,
                // decides the output layout.
                mbWithRevInfo = true;
            }

            string sDefaultFormat = BaseCommandsLocalization.GetString(
                          BaseCommandsLocalization.Name.MsgItemStatus);
            if (mbWithRevInfo)
            {
                // Seven values follow the default format. They match the seven values
                // DoDisplayObject formats in this mode: path, status code, revision id, parent id,
                // timestamp, branch spec and repository spec. Status is always shown as a number
                // here.
                mFormat = FormatString.GetInfoFormatString(
                            cla["--format"], sDefaultFormat,
                            "path", "status", 1, 1, System.DateTime.MinValue,
                            "br:/main#1", "rep:codice@repserver:localhost:8084");
                mbUseDefaultStatusString = false;
            }
            else
            {
                mFormat = FormatString.GetInfoFormatString(cla["--format"], sDefaultFormat,
                            "path", "status");
                // Localized status names are used only when the resulting format equals the
                // default one. A custom format gets the numeric status code instead.
                mbUseDefaultStatusString = (mFormat == sDefaultFormat);
            }

            try
            {
                GetStatusCmdImpl cmdImpl = new GetStatusCmdImpl(this);
                string path;
                // Each remaining argument is treated as a path and processed in turn with the same
                // modifiers.
                while ((path = cla.ReadArgument())!=null)
                {
                    cmdImpl.GetStatus(path, modifiers);
                }

                GetStatusTimer timer = cmdImpl.GetStatistics();
                // The timer is stopped after all paths, so the figures cover the whole run. Stats
                // always go to the debug log and are printed only with --stats.
                timer.Stop();

                string sStats = GetStatsString(timer);
                if (cla["--stats"]!=null)
                {
                    cmdNotifier.NotifyMessage(sStats);
                }
                mLog.Debug(sStats);
            }
            catch (CmException e)
            {
                // A CmException stops the remaining paths and gives exit code -1. Other exception
                // types are not caught here.
                cmdNotifier.NotifyError(e.Message);
                return -1;
            }

            // With no path at all, the loop does nothing and stats are still gathered, but the
            // usage text is then shown with exit code 1.
            if (cla.ArgumentReadCount()>0)
                return 0;

            cmdNotifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Maps a Status to its localized message. NotControlled and NotInWorkspace share the
        /// private-item message, and any status not listed gives an empty string.
        /// </summary>
        static string GetDefaultStatusString(Status status)
        {
            switch (status)
            {
                case Status.Added:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemAdded);
                case Status.AddedNotOnDisk:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemAddedNotOnDisk);
                case Status.Changed:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemChanged);
                case Status.CheckOut:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemCheckedout);
                case Status.CheckoutNotOnDisk:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemCheckedoutNotOnDisk);
                case Status.Controlled:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemCheckedin);
                case Status.CheckinNotOnDisk:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemCheckedinNotOnDisk);
                case Status.Ignored:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemIgnored);
                case Status.NotOnDisk:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemNotOnDisk);
                case Status.NotControlled:
                case Status.NotInWorkspace:
                    return BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MsgItemPrivate);
            }
            return string.Empty;
        }

        protected override void DoDisplayObject(object obj)
        {
            // args[0] is the path and args[1] the Status. In revision mode, a five-element array
            // also carries the revision, repository and branch at indexes 2 to 4.
            object[] args = obj as object[];

            if (mbWithRevInfo)
            {
                // These defaults stay when the array has another length or an entry is null: ids
                // of -1, DateTime.MinValue and empty spec strings.
                long id = -1;
                long idparent = -1;
                DateTime dateTime = System.DateTime.MinValue;
                //br:/main#38 
                string changeset = string.Empty;
                //rep:codice@repserver:192.168.2.31:8084 
                string repSpec = string.Empty;

                if (args.Length == 5)
                {
                    RevisionInfo revision = args[2] as RevisionInfo;
                    Codice.CM.Common.RepositoryInfo repository = args[3] as Codice.CM.Common.RepositoryInfo;
                    BranchInfo branch = args[4] as BranchInfo;

                    if (revision != null)
                    {
                        id = revision.Id;
                        idparent = revision.ParentId;
                        dateTime = revision.LocalTimeStamp;
                    }

                    if (branch != null)
                    {
                        // Built as br:name#changeset from the branch name and the revision's
                        // ChangesetToString.
                        changeset = string.Format("br:{0}#{1}", branch.Name, revision.ChangesetToString());
                    }

                    if (repository != null)
                    {
                        // Built as rep:name@repserver:server from the repository's name and
                        // server.
                        repSpec = string.Format("rep:{0}@repserver:{1}", repository.Name, repository.Server);
                    }
                }

                // The status goes in as its integer code in text form, not as a localized name.
                NotifyMessage(string.Format(mFormat,
                   args[0], ((int)args[1]).ToString(), id, idparent, dateTime, changeset, repSpec));
            }
            else if (mbUseDefaultStatusString)
            {
                NotifyMessage(string.Format(mFormat, args[0],
                    GetDefaultStatusString((Status)args[1])));
            }
            else
            {
                NotifyMessage(string.Format(mFormat, args[0],
                    ((int)args[1]).ToString()));
            }
        }

        /// <summary>
        /// Writes one line per timer field, then the per-method timings and the total from
        /// GetTotalTime.
        /// </summary>
        string GetStatsString(GetStatusTimer timer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(
                "Time Time Before Recurse: {0}{1}", timer.beforeRecurseTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time fsNodes: {0}{1}", timer.fsNodesTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time GetWorkspaceInfo: {0}{1}", timer.getWorkspaceInfoTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time GetWorkspaceTree: {0}{1}", timer.getWorkspaceTreeTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time IsSameFileCheck: {0}{1}", timer.isSameFileCheck, Environment.NewLine));
            sb.Append(string.Format(
                "Time PathResolver: {0}{1}", timer.pathResolverTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time PathCombine: {0}{1}", timer.pathCombineTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time CheckChanged: {0}{1}", timer.checkChangedTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time CheckExcluded: {0}{1}", timer.checkExcludedTime, Environment.NewLine));
            sb.Append(string.Format(
                "Time DisplayObject: {0}{1}", timer.displayObjectsTime, Environment.NewLine));
            sb.Append("Time per method" + Environment.NewLine);
            sb.Append(string.Format(
                "Time method Print: {0}{1}", timer.printMethodTime, Environment.NewLine, Environment.NewLine));
            sb.Append(string.Format(
                "Time method GetStatus (with recurse): {0}{1}", timer.getStatusRecursive, Environment.NewLine));
            sb.Append(string.Format(
                "Total time: {0}{1}", timer.GetTotalTime(), Environment.NewLine));
            return sb.ToString();
        }

        /// <summary>
        /// Execute writes these three fields and DoDisplayObject reads them, so each instance
        /// carries the settings of its current run.
        /// </summary>
        string mFormat = string.Empty;
        bool mbWithRevInfo = false;
        bool mbUseDefaultStatusString = false;
        /// <summary>
        /// Shared by all instances, and receives the statistics text at debug level.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("GetStatusCmd");
    }
}
