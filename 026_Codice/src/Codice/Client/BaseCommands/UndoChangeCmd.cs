/*
 * Console command that reverts local changes on the given paths. It validates options, builds the
 * output and error formats, and runs UndoChangeCmdImpl. That class reports each path's success
 * through DisplayObject and each failure through NotifyException. The exit code is mResult, which
 * becomes 1 if any path fails or a CmException escapes.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class UndoChangeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDOCHANGE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UNDOCHANGE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UNDOCHANGE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] cmdOptions =
            {
                "-R", "-r", "--recursive", "--format", "--errorformat"
            };

            string reason;
            if (!CheckCommandOptions.Check(cla, cmdOptions, out reason))
            {
                notifier.NotifyError(reason);
                return 1;
            }

            // The default success format is the localized done message, with the path as argument
            // {0}.
            mOutputFormat = FormatString.GetInfoFormatString(
                cla["--format"],
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdUnchangeDone),
                "path",
                0);

            // The default error format "{1}" prints only the exception message; {0} is the path.
            mErrorFormat = FormatString.GetInfoFormatString(
                cla["--errorformat"],
                "{1}",
                "path",
                "exception");

            string[] paths = cla.GetPathsFromArguments();

            // Giving no path at all is a usage error.
            if (cla.ArgumentReadCount() < 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }


            try
            {
                UndoChangeCmdImpl undoChangeCmdImpl = new UndoChangeCmdImpl(this);
                undoChangeCmdImpl.UndoChange(paths);
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                mResult = 1;
            }
            return mResult;
        }

        protected override void DoDisplayObject(Object obj)
        {
            // Success lines go out through NotifyError, formatted with the object and 0.
            NotifyError(String.Format(mOutputFormat, obj, 0));
        }

        public override void NotifyException(Exception ex, Object obj)
        {
            string errorMsg = Localization.GetCorrectExceptionMessage(ex.Message);

            // Only records the failure, so the remaining paths are still processed.
            mResult = 1; 
            NotifyError(String.Format(mErrorFormat, obj, errorMsg));
        }

        string mOutputFormat;
        string mErrorFormat;
        int mResult = 0;
    }
}
