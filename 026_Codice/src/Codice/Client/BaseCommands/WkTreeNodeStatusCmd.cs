/*
 * A console command that prints a numeric workspace tree status for each path argument. Execute
 * passes each path through Platform.GetSymLinkPath, asks a new WkTreeNodeStatusCmdImpl for its
 * status and writes the enum's integer value. The impl takes the controlled status from the
 * workspace tree handler and adds an Ignored bit when the ignored-files filter matches the path.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class WkTreeNodeStatusCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WKTREENODESTATUS");
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute (CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            try
            {
                string path;
                while ((path = cla.ReadArgument()) != null)
                {
                    path = Platform.GetSymLinkPath(path);
                    // A new impl is built for every path, so the tree handler and ignore filter
                    // are fetched again for each argument.
                    WkTreeNodeStatusCmdImpl wkTreeNodeStatusCmd = new WkTreeNodeStatusCmdImpl(this);
                    WktreeNodeStatus status = wkTreeNodeStatusCmd.GetStatus(path);
                    notifier.NotifyMessage(
                        ((int)status).ToString()
                    );
                }

                // This check runs after the loop: with no arguments, usage is reported and 1 is
                // returned. Success returns 0, and any exception returns -1 after reporting its
                // message.
                if (cla.ArgumentReadCount() == 0)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                notifier.NotifyError(ex.Message);
                return -1;
            }
        }
    }

    public class WkTreeNodeStatusCmdImpl : CmdImpl
    {
        public WkTreeNodeStatusCmdImpl(ICmdNotifier notifier)
            : base (notifier)
        {
            mCmd = new BaseCommandsImpl();
            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mIgnoredFilter = new IgnoredFilesFilter(Config.GlobalConfig.Instance, true);
        }

        public WktreeNodeStatus GetStatus(string wkPath)
        {
            WktreeNodeStatus status = GetControlledStatus(wkPath);
            // Ignored is OR-ed in, so a status can carry both its controlled value and the Ignored
            // bit.
            if (mIgnoredFilter.IsIgnored(wkPath))
                status |= WktreeNodeStatus.Ignored;
            return status;
        }

        WktreeNodeStatus GetControlledStatus(string wkPath)
        {
            WorkspaceInfo wkInfo = mCmd.GetWorkspaceFromPath(wkPath, false);
            // A path that lies in no workspace is reported as Private without querying the tree
            // handler.
            return (wkInfo == null) ?
                WktreeNodeStatus.Private : mTreeHandler.GetWorkspaceTreeNodeStatus(wkInfo, wkPath);
        }

        IBaseCommands mCmd;
        IWorkspaceTreeHandler mTreeHandler;
        IgnoredFilesFilter mIgnoredFilter;
    }
}
