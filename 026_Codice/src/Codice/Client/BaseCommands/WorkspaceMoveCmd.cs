/*
 * Console command that moves a workspace to a new directory. The first argument is a workspace
 * spec, with or without the "wk:" prefix; the second is the target path. A regular workspace gets
 * its directory created if needed and is relocated straight away. A dynamic workspace gets its
 * target directory prepared and, on Windows, its path normalized. It is then relocated, and the
 * command waits up to 30 seconds for it to mount.
 */
using System;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceMoveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_MOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_MOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_MOVE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string wkName;

            string wkSpec = cla.ReadArgument();

            if (string.IsNullOrEmpty(wkSpec))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Adding the prefix lets bare names be parsed as workspace specs.
            if (!wkSpec.StartsWith("wk:"))
                wkSpec = "wk:" + wkSpec;

            SpecGenerator specGen = new SpecGenerator();
            WorkspaceSpec wkspec = specGen.GenWorkspaceSpec(wkSpec);

            if (wkspec == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorIncorrecWkspec));
                return 1;
            }

            // A spec that parses but matches no workspace is reported with the same error as one
            // that does not parse.
            WorkspaceInfo wkInfo = new SpecResolver().GetObjectInfoFromSpec(wkspec) as WorkspaceInfo;

            if (wkInfo == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorIncorrecWkspec));
                return 1;
            }

            wkName = wkspec.WorkspaceName;

            string path = cla.ReadArgument();

            // Fewer than two arguments read means the target path is missing.
            if (cla.ArgumentReadCount() < 2)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            if ((wkName == null) || (path == null))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            IWorkspaceHandler wkHandler =
                CmConnection.Get().GetWorkspaceHandler();

            // The regular path ends here with exit code 0 and no success message.
            if (!wkInfo.IsDynamic)
            {
                path = Platform.GetPath(path);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                wkHandler.ChangeWorkspaceLocation(wkInfo, path);
                return 0;
            }

            DynamicWorkspaceDirectory.CreateParentIfItDoesntExist(path);
            DynamicWorkspaceDirectory.CleanDirectoryIfExistsAndEmpty(path);

            // A bare Windows root volume is replaced by the path FixWindowsRootVolumePath builds
            // from its volume id.
            if (PathHelper.IsWindowsRootVolume(path))
                path = FixWindowsRootVolumePath.Fix(PathHelper.GetVolumeId(path));

            if (PlatformIdentifier.IsWindows())
            {
                // A relative path is resolved against the current directory, and the drive letter
                // is lowercased. For example, "C:\ws" becomes "c:\ws".
                path = Path.GetFullPath(path);
                path = char.ToLower(path[0]) + path.Substring(1);
            }

            wkHandler.ChangeWorkspaceLocation(wkInfo, path);

            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMessageMvworkspaceDynamicWaitToMount));

            // Bounds how long the command blocks while the handler waits for the dynamic workspace
            // to mount.
            TimeSpan maxTimeToWait = TimeSpan.FromSeconds(30);
            wkHandler.WaitUntilDynamicWorkspaceIsMounted(wkInfo, maxTimeToWait);

            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMessageMvworkspaceDynamicMounted));

            return 0;
        }
    }
}
