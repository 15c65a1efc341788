/*
 * Translates update command-line options into an UpdateFlags bit set and offers one test per flag
 * for the rest of the update code. An option counts as given when the arguments return anything
 * non-null for its name; its value is never read. The incompatible pair of options is rejected
 * before any flag is built.
 */
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class UpdateFlagsReader
    {
        internal static UpdateFlags GetUpdateFlagsFromArguments(
            CommandLineArguments cla)
        {
            // Passing --fast together with --recursewk throws here, so no flags are returned for
            // that combination.
            CheckUpdateModeRestrictions(cla);

            UpdateFlags flags = UpdateFlags.None;

            if (cla["--verbose"] != null)
                flags |= UpdateFlags.Verbose;

            if (cla["--silent"] != null)
                flags |= UpdateFlags.Silent;

            // --xml sets the same Silent bit as --silent, so later code cannot tell the two
            // options apart from the flags.
            if (cla["--xml"] != null)
                flags |= UpdateFlags.Silent;

            if (cla["--stats"] != null)
                flags |= UpdateFlags.ShowStats;

            if (cla["--recursewk"] != null)
                flags |= UpdateFlags.AllWorkspacesInside;

            if (cla["--machinereadable"] != null)
                flags |= UpdateFlags.MachineReadable;

            if (cla["--override"] != null)
                flags |= UpdateFlags.Override;

            if (cla["--cloaked"] != null)
                flags |= UpdateFlags.UpdateCloaked;

            if (cla["--fast"] != null)
                flags |= UpdateFlags.Fast;

            if (cla["--skipchangedcheck"] != null)
                flags |= UpdateFlags.AvoidCheckChanged;

            return flags;
        }

        internal static bool IsSingleWorkspaceUpdate(UpdateFlags flags)
        {
            // True unless AllWorkspacesInside, set by --recursewk, is present.
            return !((flags & UpdateFlags.AllWorkspacesInside) == 
                        UpdateFlags.AllWorkspacesInside);
        }

        internal static bool IsFastUpdate(UpdateFlags flags)
        {
            return (flags & UpdateFlags.Fast) == UpdateFlags.Fast;
        }

        internal static bool IsVerbose(UpdateFlags flags)
        {
            return (flags & UpdateFlags.Verbose) == UpdateFlags.Verbose;
        }

        internal static bool IsSilent(UpdateFlags flags)
        {
            return (flags & UpdateFlags.Silent) == UpdateFlags.Silent;
        }

        internal static bool IsMachineReadable(UpdateFlags flags)
        {
            return (flags & UpdateFlags.MachineReadable) == UpdateFlags.MachineReadable;
        }

        internal static bool ShowStats(UpdateFlags flags)
        {
            return (flags & UpdateFlags.ShowStats) == UpdateFlags.ShowStats;
        }

        internal static bool NeedUpdateCloaked(UpdateFlags flags)
        {
            return (flags & UpdateFlags.UpdateCloaked) == UpdateFlags.UpdateCloaked;
        }

        internal static bool GenUpdateReport(UpdateFlags flags)
        {
            // No option read in GetUpdateFlagsFromArguments sets GenUpdateReport, so this is true
            // only when a caller adds that bit itself.
            return (flags & UpdateFlags.GenUpdateReport) == UpdateFlags.GenUpdateReport;
        }

        static void CheckUpdateModeRestrictions(CommandLineArguments cla)
        {
            if (cla["--fast"] != null &&
                cla["--recursewk"] != null)
            {
                throw new CmClientException(
                    "INCOMPATIBLE_CMD_OPTIONS",
                    new object[] { "--fast, --recursewk" });
            }
        }
    }
}
