/*
 * Runs a workspace update in one of two modes chosen from the flags: a fast update or the standard
 * UpdateCmdImpl update. The fast mode is used only when the Fast flag is set and the
 * deleted-changeset check on the workspace returns false; in every other case the standard update
 * runs. Both modes report through the notifier given at construction.
 */
using Codice.Client.Commands;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;

namespace Codice.Client.BaseCommands
{
    internal class UpdateLauncher
    {
        internal UpdateLauncher(
            WorkspaceInfo wkInfo, UpdateFlags flags,
            ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mFlags = flags;
            mNotifier = notifier;
        }

        internal IUpdateResult Launch(string path)
        {
            // Shortest overload: no format, XML config, merge controller or selector.
            return Launch(path, null, null, null, null);
        }

        internal IUpdateResult Launch(
            string path,
            string formatString,
            XmlOutputConfig xmlConfig,
            IRunMergeDuringUpdate mergeForUpdateController)
        {
            return Launch(path, formatString, xmlConfig, mergeForUpdateController, null);
        }

        internal IUpdateResult Launch(
            string path,
            string format,
            XmlOutputConfig xmlConfig,
            IRunMergeDuringUpdate controller,
            WorkspaceSelector selector)
        {
            if (IsFastUpdate())
            {
                // When the check returns true, a fast request falls back to the standard update.
                // The path, format, XML config, controller and selector are used only by the
                // standard update; the fast mode works from the workspace info alone.
                if (!IsWorkspaceChangesetDeleted.Check(mWkInfo))
                    return LaunchFastUpdate();
            }

            return LaunchStandardUpdate(path, format, xmlConfig, controller, selector);
        }

        FastUpdateResult LaunchFastUpdate()
        {
            FastUpdateCmdImpl.Options options = FastUpdateCmdImpl.Options.None;

            if (UpdateFlagsReader.ShowStats(mFlags))
                options |= FastUpdateCmdImpl.Options.Stats;

            if (UpdateFlagsReader.NeedUpdateCloaked(mFlags))
                options |= FastUpdateCmdImpl.Options.SkipCheckCloaked;

            FastUpdateProgress progress = null;

            if (!UpdateFlagsReader.IsSilent(mFlags))
                progress = new FastUpdateProgress(mNotifier);

            FastUpdateCmdImpl fastUpdate =
                FastUpdateFactory.BuildFastUpdateCmdImpl(progress, null);

            FastUpdateResult fastUpdateResult = fastUpdate.Update(mWkInfo, options);

            FastUpdatePrinter printer = new FastUpdatePrinter(mNotifier);
            // The printer is still called when silent and receives the silent flag along with the
            // result.
            printer.PrintResults(fastUpdateResult, UpdateFlagsReader.IsSilent(mFlags));
            return fastUpdateResult;
        }

        StandardUpdateResult LaunchStandardUpdate(
            string path,
            string format,
            XmlOutputConfig xmlConfig,
            IRunMergeDuringUpdate controller,
            WorkspaceSelector selector)
        {
            UpdateCmdImpl updateCmdImpl = new UpdateCmdImpl(
                mNotifier,
                format,
                controller);

            return updateCmdImpl.Update(path, mFlags, selector, xmlConfig);
        }

        bool IsFastUpdate()
        {
            return UpdateFlagsReader.IsFastUpdate(mFlags);
        }

        WorkspaceInfo mWkInfo;
        ICmdNotifier mNotifier;
        UpdateFlags mFlags;
    }
}
