/*
 * Implements the console move command: validates options, reads every positional argument and
 * treats the last one as the destination. Exactly two arguments run a single silent move that
 * prints a formatted success message and, when the destination is a symlink, refreshes that node's
 * stored local info. More than two move each source into the destination in order, stopping at the
 * first error. Errors are printed with a configurable format and return 1; success returns 0.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class MoveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_MOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_MOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_MOVE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            // Any option outside these three is reported and ends the command with 1.
            string[] knownOptions = new string[] { "--format", "--errorformat", "--nomoveondisk" };
            string faultyOption;
            if (!CheckCommandOptions.Check(
                    cla, knownOptions, out faultyOption))
            {
                cmdNotifier.NotifyError(faultyOption);
                return 1;
            }

            // Moving on disk is the default; the presence of --nomoveondisk turns it off.
            bool bMoveOnDisk = cla["--nomoveondisk"] == null;

            System.Collections.Generic.List<string> src = new System.Collections.Generic.List<string>();
            string argument;
            while ((argument = cla.ReadArgument()) != null)
            {
                src.Add(argument);
            }

            // Fewer than two read arguments means there is no source and destination pair, so
            // usage is shown.
            if (cla.ArgumentReadCount() < 2)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            //format out params
            string outputformat = cla["--format"];
            string overwrittenformat = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMoved);
            // The three named placeholders map to {0} source, {1} destination and {2} code; Move
            // passes 0 as the code.
            string outputFormat = FormatString.GetInfoFormatString(
                        outputformat,
                        overwrittenformat,
                        new string[] { "message1", "message2", "code" });

            //format errors
            string errorFormat = cla["--errorformat"];
            // The default error format "{2}" prints only the exception message, without source or
            // destination.
            string error = FormatString.GetInfoFormatString(
                        errorFormat, "{2}", new string[] { "source", "destination", "message" });

            if (src.Count == 2)
            {
                return Move(cmdNotifier, src[0], src[1], outputFormat, error, bMoveOnDisk);
            }
            // For arguments "a b c d", d is removed as the destination and a, b, c are moved into
            // it.
            if (src.Count > 2)
            {
                string dest = src[src.Count - 1];
                src.RemoveAt(src.Count - 1);
                return Move(cmdNotifier, src, dest, outputFormat, error, bMoveOnDisk);
            }
            cmdNotifier.NotifyError(GetUsage(cla));
            return 1;
        }

        static int Move(ICmdNotifier notifier, string src, string dst,
           string outputFormat, string errorFormat, bool bMoveOnDisk)
        {
            // The single move is silent and throws when the destination is private, with the disk
            // move added unless disabled.
            MoveModifiers modifiers = MoveModifiers.Silent
                                 | MoveModifiers.ThrowExOnPrivateDst;

            if (bMoveOnDisk)
                modifiers |= MoveModifiers.MoveOnDisk;

            try
            {
                MoveCmdImpl wkMoveCmd = new MoveCmdImpl(notifier);
                wkMoveCmd.Move(src, dst, modifiers);

                notifier.NotifyMessage(string.Format(outputFormat, src, dst, 0));

                //NOTE: If destination is a symlink then the workspace info should be synced
                //ejecuting informations, only in movecmd function they are update,
                //thus call moveCmd informing about the symbolic change and this workspace
                //in thi case we just need to update workspace data revision, no printing info data
                if (Platform.IsSymlink(dst))
                    UpdateSymlinkWkRevision(dst);
            }
            catch (System.Exception e)
            {
                notifier.NotifyError(string.Format(errorFormat, src, dst,
                    Localization.GetCorrectExceptionMessage(e.Message)));
                return 1;
            }

            return 0;
        }

        static int Move(ICmdNotifier notifier, System.Collections.Generic.List<string> src, string dst,
          string outputFormat, string errorFormat, bool bMoveOnDisk)
        {
            // Unlike the single move, Silent is not set here and no success message is printed.
            MoveModifiers modifiers = MoveModifiers.ThrowExOnPrivateDst;

            if (bMoveOnDisk)
                modifiers |= MoveModifiers.MoveOnDisk;

            MoveCmdImpl wkMoveCmd = new MoveCmdImpl(notifier);

            // Moves already done before a failure are not undone; the first error returns 1.
            for (int i = 0; i < src.Count; i++)
            {
                try
                {
                    wkMoveCmd.Move(src[i], dst, modifiers);
                }
                catch (System.Exception e)
                {
                    notifier.NotifyError(string.Format(errorFormat, src[i], dst,
                        Localization.GetCorrectExceptionMessage(e.Message)));
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Keeps the node's size and hash but takes the current last write time of the resolved
        /// path, renames the node to that path and writes it back to the workspace tree.
        /// </summary>
        static void UpdateSymlinkWkRevision(string path)
        {
            //target is a symbolic link, then put the real path in LocalInfo and not
            //the virtual one.
            path = Platform.GetSymLinkPath(path);

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(path);

            // When the resolved path is the workspace root itself, nothing is updated.
            if (PathHelper.IsSamePath(path, wkInfo.ClientPath))
                return;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            WorkspaceTreeNode node = wkTreeHandler.GetWorkspaceTree(wkInfo, path, false);

            FileLocalInfo localInfo = new FileLocalInfo(
                BaseServices.GetLastWriteTimeUtc(path),
                node.LocalInfo.Size,
                node.LocalInfo.Hash);

            WorkspaceTreeNode.Raw.SetLocalInfo(node, localInfo);
            WorkspaceTreeNode.Raw.SetName(node, path);

            wkTreeHandler.UpdateNode(wkInfo, node);
        }
    }
}
