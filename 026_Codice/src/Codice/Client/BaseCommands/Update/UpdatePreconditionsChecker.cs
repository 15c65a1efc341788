/*
 * Checks workspace state before and around an update. It decides whether an update is partial,
 * reads the loaded and target changeset and repository, and reports when the workspace is already
 * at the target. A partial update on an out-of-date root mount is refused with a CmException. It
 * also chooses whether a pending-changes check is needed and runs it through the status command.
 * Flags are tested as bit masks, and the up-to-date message is skipped when the Silent flag is set
 * or no notifier is given.
 */
using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Update
{
    internal static class UpdatePreconditionsChecker
    {
        /// <summary>
        /// The update is partial whenever the requested path differs from the workspace root path,
        /// according to PathHelper.IsSamePath.
        /// </summary>
        internal static bool IsPartialUpdate(
            WorkspaceInfo wkInfo,
            string path)
        {
            return !PathHelper.IsSamePath(path, wkInfo.ClientPath);
        }

        /// <summary>
        /// Any failure is logged and turned into null instead of being thrown, so callers must
        /// treat null as an unknown configuration.
        /// </summary>
        internal static SnapshotInfo GetWorkspaceConfiguration(WorkspaceInfo wkInfo)
        {
            try
            {
                IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

                return new SnapshotInfo()
                {
                    ChangesetId = wkTreeHandler.GetLoadedChangeset(wkInfo),
                    RepInfo = wkTreeHandler.GetRepositoryFromPath(wkInfo.ClientPath)
                };
            }
            catch (System.Exception ex)
            {
                mLog.InfoFormat("Update: Cannot check if the workspace is up to date.");
                mLog.DebugFormat(
                    "Update - Error getting the workspace configuration: {0}{1}{2}",
                    ex.Message, System.Environment.NewLine, ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// A null selector means the workspace's own target is resolved. Otherwise the given
        /// selector decides the target changeset and repository. Failures give null, as in
        /// GetWorkspaceConfiguration.
        /// </summary>
        internal static SnapshotInfo GetTargetConfiguration(
            WorkspaceInfo wkInfo,
            WorkspaceSelector selector)
        {
            try
            {
                SnapshotInfo snapshotInfo = new SnapshotInfo();
                ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();
                if (selector == null)
                {
                    snapshotInfo.ChangesetId = selectorHandler.GetTargetChangeset(wkInfo);
                    snapshotInfo.RepInfo = selectorHandler.GetTargetRepInfo(wkInfo);
                    return snapshotInfo;
                }
                snapshotInfo.ChangesetId = selectorHandler.GetTargetChangeset(selector);
                snapshotInfo.RepInfo = selectorHandler.GetTargetRepInfo(selector);
                return snapshotInfo;
            }
            catch (System.Exception ex)
            {
                mLog.InfoFormat("Update: Cannot check if the workspace is up to date.");
                mLog.DebugFormat(
                    "Update - Error getting the selector configuration: {0}{1}{2}",
                    ex.Message, System.Environment.NewLine, ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// The message and notifier check comes first, so silent runs make no server calls. A
        /// message is printed only when the path's mount is the root, its repository equals the
        /// target's, and the loaded changeset equals the target. Any mismatch returns quietly.
        /// </summary>
        internal static void CheckIsUpToDateForChangedPartial(
            WorkspaceInfo wkInfo,
            string path,
            WorkspaceSelector selector,
            UpdateFlags flags,
            ICmdNotifier notifier)
        {
            if (!IsUpToDateMessageNeeded(flags, notifier))
                return;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            MountPointWithPath mount = wkTreeHandler.GetMountPointFromPath(path);
            // A path under a non-root mount never gets the up-to-date message.
            if (!mount.IsRoot)
                return;

            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();
            RepositorySpec targetRepSpec =
                selectorHandler.GetTargetRepSpec(selector);

            if (!targetRepSpec.Equals(mount.RepSpec))
                return;

            long loadedCsetId =
                wkTreeHandler.GetLoadedChangeset(wkInfo);

            long targetCsetId =
                selectorHandler.GetTargetChangeset(selector);

            if (loadedCsetId != targetCsetId)
                return;

            PrintWorkspaceUpToDate(wkInfo, mount.RepSpec, loadedCsetId, notifier);
        }

        /// <summary>
        /// Same test as the partial variant, but the caller supplies both repository specs, so no
        /// mount lookup is needed. The repository comparison comes before the changeset queries.
        /// </summary>
        internal static void CheckIsUpToDateForChangedFull(
            WorkspaceInfo wkInfo,
            RepositorySpec wkRepSpec,
            RepositorySpec targetRepSpec,
            WorkspaceSelector selector,
            UpdateFlags flags,
            ICmdNotifier notifier)
        {
            if (!IsUpToDateMessageNeeded(flags, notifier))
                return;

            if (!targetRepSpec.Equals(wkRepSpec))
                return;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            long loadedCsetId = wkTreeHandler.GetLoadedChangeset(wkInfo);

            long targetCsetId = selectorHandler.GetTargetChangeset(selector);

            if (loadedCsetId != targetCsetId)
                return;

            PrintWorkspaceUpToDate(wkInfo, wkRepSpec, loadedCsetId, notifier);
        }

        /// <summary>
        /// On a partial update this can throw. On a full update it only decides whether to print
        /// the up-to-date message.
        /// </summary>
        internal static void CheckIsUpToDate(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            RepositorySpec targetRepSpec,
            long loadedCsetId,
            long targetCsetId,
            bool bIsPartial,
            UpdateFlags flags,
            ICmdNotifier notifier)
        {
            if (bIsPartial)
            {
                if (!mount.IsRoot)
                    return;

                // For example, loaded changeset 120 with target 125 on the root mount throws
                // CANNOT_UPDATE_WORKSPACE_OUT_OF_DATE. A different target repository throws as
                // well, even when both changesets are the same.
                if (loadedCsetId != targetCsetId ||
                    !targetRepSpec.Equals(mount.RepSpec))
                {
                    throw new CmException("CANNOT_UPDATE_WORKSPACE_OUT_OF_DATE");
                }

                // The flag check comes after the throw, so Silent suppresses only the message,
                // never the out-of-date refusal.
                if (!IsUpToDateMessageNeeded(flags, notifier))
                    return;

                PrintWorkspaceUpToDate(wkInfo, mount.RepSpec, loadedCsetId, notifier);

                return;
            }

            // On a full update, differing changesets simply mean there is work to do, so nothing
            // is printed and nothing is thrown.
            if (loadedCsetId != targetCsetId)
                return;

            if (!IsUpToDateMessageNeeded(flags, notifier))
                return;

            if (!targetRepSpec.Equals(mount.RepSpec))
                return;

            PrintWorkspaceUpToDate(wkInfo, mount.RepSpec, loadedCsetId, notifier);
        }

        static void PrintWorkspaceUpToDate(
            WorkspaceInfo wkInfo,
            RepositorySpec wkRepSpec,
            long wkLoadedCsetId,
            ICmdNotifier notifier)
        {
            // A loaded changeset of -1 gets no message at all.
            if (wkLoadedCsetId == -1)
                return;

            // Builds changeset@repository@server. For example, changeset 57 in repository "code"
            // on server "localhost:8087" gives "57@code@localhost:8087".
            string revSpecStr = wkLoadedCsetId +
                "@" + wkRepSpec.Name +
                "@" + wkRepSpec.Server;

            string str = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UpdateWkIsUpToDate),
                wkInfo.ClientPath,
                revSpecStr);

            // The same formatted text is sent as the message and, with a "STAGE" tag, in the extra
            // array.
            notifier.NotifyRawMessage(
                str,
                new[] { "STAGE", str });
        }
        static bool IsUpToDateMessageNeeded(
            UpdateFlags flags,
            ICmdNotifier notifier)
        {
            // Both conditions are needed: a null notifier has nowhere to print, and Silent asks
            // for no output.
            return notifier != null && !IsSilentSet(flags);
        }

        /// <summary>
        /// Forced, Override or AvoidCheckChanged each turn off the changed-content check. So does a
        /// null workspace repository or one that differs from the target, since only a
        /// same-repository update gets it.
        /// </summary>
        internal static bool IsCheckChangedNeeded(
            RepositorySpec wkRepSpec,
            RepositorySpec targetRepSpec,
            UpdateFlags flags)
        {
            if (IsForcedSet(flags) ||
                IsOverrideSet(flags) ||
                IsAvoidCheckChangedSet(flags))
                return false;

            if (wkRepSpec == null ||
                !wkRepSpec.Equals(targetRepSpec))
                return false;

            return true;
        }

        internal static bool HasChanges(
            WorkspaceInfo wkInfo,
            string path,
            bool checkChanged,
            ICmdNotifier notifier)
        {
            // Checkouts, added, deleted, moved, copied and replaced items are always looked for.
            // Content changes of other items are searched only when checkChanged is true.
            WorkspaceStatusOptions options =
                WorkspaceStatusOptions.FindCheckouts |
                WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindDeleted |
                WorkspaceStatusOptions.FindMoved |
                WorkspaceStatusOptions.FindCopied |
                WorkspaceStatusOptions.FindReplaced |
                WorkspaceStatusOptions.FindMovedSrcAlone;

            if (checkChanged)
                options = options | WorkspaceStatusOptions.FindChanged;

            WorkspaceStatusCmdImpl statusCmd = new WorkspaceStatusCmdImpl(notifier);
            WorkspaceStatusResult statusResult = statusCmd.GetChanges(
                wkInfo,
                path,
                options,
                new MovedMatchingOptions(),
                SearchChanges.RecursionDepth.Infinity);

            // True only when the status result and its change list both exist and the list holds
            // at least one entry.
            return statusResult != null &&
                statusResult.Changes != null &&
                statusResult.Changes.Count > 0;
        }

        static bool IsSilentSet(UpdateFlags flags)
        {
            return IsFlagSet(flags, UpdateFlags.Silent);
        }

        static bool IsOverrideSet(UpdateFlags flags)
        {
            return IsFlagSet(flags, UpdateFlags.Override);
        }

        static bool IsForcedSet(UpdateFlags flags)
        {
            return IsFlagSet(flags, UpdateFlags.Forced);
        }

        static bool IsAvoidCheckChangedSet(UpdateFlags flags)
        {
            return IsFlagSet(flags, UpdateFlags.AvoidCheckChanged);
        }

        /// <summary>
        /// Every bit of flagTocheck must be set in flags, so a combined mask needs all its bits. A
        /// zero mask always gives true.
        /// </summary>
        static bool IsFlagSet(UpdateFlags flags, UpdateFlags flagTocheck)
        {
            return (flags & flagTocheck) == flagTocheck;
        }

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
