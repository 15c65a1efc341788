/*
 * Static helpers shared by the checkin commands: building apply-local-changes options from the
 * command line, reading the paths to check in, and printing the errors that a checkin ignored.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.Threading;

namespace Codice.Client.BaseCommands
{
    internal static class ApplyLocalChangesOptionsFromArguments
    {
        /// <summary>
        /// Starts from the generic apply options. It adds the Changed type when that is forced or
        /// --applychanged is given, and honours --ignorefailed. It always sets the operation to
        /// Checkin and copies the symlink flag.
        /// </summary>
        internal static ApplyLocalChangesOptions Get(
            bool forceApplyLocallyChanged,
            bool processSymlinks,
            CommandLineArguments cla)
        {
            ApplyLocalChangesOptions options = ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);

            if (forceApplyLocallyChanged || cla["--applychanged"] != null)
                options.TypesToApply |= ChangeTypes.Changed;

            if (cla["--ignorefailed"] != null)
                options.bIgnoreFailedCOs = true;

            options.Operation = DependenciesOperation.Checkin;
            options.bProcessSymlinks = processSymlinks;

            return options;
        }
    }

    internal static class PartialCheckinArguments
    {
        /// <summary>
        /// With no paths, the current directory is used and the force flag becomes false. The flag
        /// is true only for explicit, non-wildcard paths that all exist as files. For example,
        /// "a.cs b.cs" gives true, while a directory among them gives false.
        /// </summary>
        internal static List<string> ReadPathsFromArguments(
            CommandLineArguments cla,
            bool bProcessSymlinks,
            out bool bForceApplyLocallyChanged)
        {
            List<string> paths = CommandLinePaths.ReadAndFilterPaths(cla, bProcessSymlinks);

            bool bUseCurrentDirectory = paths.Count == 0;

            if (bUseCurrentDirectory)
                paths.Add(CurrentDirectory.Get());

            // If it's not a wildcards selection that contains only files,
            // we have to do the full status to check the locally changed, so that the review
            // action is not enabled.
            bForceApplyLocallyChanged = !bUseCurrentDirectory &&
                cla.GetWildCardArguments().Count == 0 &&
                ContainsOnlyFiles(paths);

            return paths;
        }

        /// <summary>
        /// File.Exists is false for directories and missing paths, so either one makes the result
        /// false. An empty or null list also gives false.
        /// </summary>
        static bool ContainsOnlyFiles(List<string> paths)
        {
            if (paths == null || paths.Count == 0)
                return false;

            foreach (string path in paths)
            {
                if (!File.Exists(path))
                    return false;
            }

            return true;
        }
    }

    internal static class PrintCheckinIgnoredErrors
    {
        internal static void Print(
            ICmdNotifier cmdNotifier,
            List<ItemError> ignoredErrors,
            WorkspaceInfo wkInfo)
        {
            // An empty list prints nothing.
            if (ignoredErrors.Count == 0)
                return;

            string msg = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageCiIgnoredError);

            string clientPath;
            string ignoredErrorMsg;

            foreach (ItemError ignoredError in ignoredErrors)
            {
                clientPath = ignoredError.Path;

                // A path inside the workspace is shown relative to its root in repository format.
                // For example, with root "/wk", the path "/wk/src/a.cs" keeps "/src/a.cs" before
                // conversion. Paths outside the workspace are printed as they are.
                if (PathHelper.IsContainedOn(ignoredError.Path, wkInfo.ClientPath))
                    clientPath = WorkspacePath.ToCMFormat(
                        ignoredError.Path.Substring(wkInfo.ClientPath.Length));

                ignoredErrorMsg = string.Format(
                    msg, clientPath, ignoredError.Error.Message);

                // Each message is both logged as a warning and sent to the notifier as a raw
                // error.
                mLog.Warn(ignoredErrorMsg);

                cmdNotifier.NotifyRawError(ignoredErrorMsg,
                    "ERROR",
                    ignoredErrorMsg);
            }
        }

        static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger(
            "Checkin");
    }
}
