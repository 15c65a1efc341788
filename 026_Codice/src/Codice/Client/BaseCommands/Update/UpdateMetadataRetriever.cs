/*
 * Static helpers that fetch the metadata an update needs and charge the time spent to StatTimer
 * counters. They solve the selector into tree content, read the workspace tree, read the changeset
 * currently loaded for a mount, and turn unresolved xlinks into notifications and report errors.
 * Selector solving is the only path here that raises an error; xlink problems are reported without
 * stopping the update.
 */
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.BaseCommands.Config;

using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Update
{
    internal static class UpdateMetadataRetriever
    {
        /// <summary>
        /// The call to the tree handler passes true as its third argument. The elapsed time goes to
        /// the workspace-content timer.
        /// </summary>
        internal static WorkspaceTreeNode GetWorkspaceTree(
            WorkspaceInfo wkInfo,
            string path,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            int iStart = StatTimer.GetTime();

            WorkspaceTreeNode wkMainTreeNode = wkTreeHandler.GetWorkspaceTree(
                wkInfo, path, true);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerGetWkContent, iStart);

            return wkMainTreeNode;
        }

        /// <summary>
        /// A mount at the workspace root uses the workspace-wide overload. Any other mount asks for
        /// that mount's own loaded changeset.
        /// </summary>
        internal static long GetLoadedChangesetId(
            WorkspaceInfo wkInfo, MountPointWithPath mount, IWorkspaceTreeHandler wkTreeHandler)
        {
            if (mount.IsWorkspaceRoot)
                return wkTreeHandler.GetLoadedChangeset(wkInfo);

            return wkTreeHandler.GetLoadedChangeset(wkInfo, mount);
        }

        /// <summary>
        /// Fails with UPDATE_GET_REVINFO when the content, its tree, or the tree's revision info is
        /// null. The solve-selector timer is updated only on success, because the throw skips it.
        /// </summary>
        internal static TreeContent GetSelectorContent(
            WorkspaceInfo wkInfo, string path, WorkspaceSelector selector,
            UpdateFlags updFlags, ISelectorHandler selectorHandler)
        {
            int iStart = StatTimer.GetTime();

            TreeContent selectorContent = GetSelectorTreeContent(
                wkInfo, path, selector, updFlags, selectorHandler);

            if (selectorContent == null || selectorContent.Tree == null ||
                selectorContent.Tree.RevInfo == null)
                throw new CmException("UPDATE_GET_REVINFO", path);

            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerSolveSelector, iStart);

            return selectorContent;
        }

        /// <summary>
        /// Each unresolved xlink is both sent to the message manager and added as an error line,
        /// keyed by its path. Nothing is thrown, so the caller continues the update with the
        /// remaining content. Both the early return and the normal end charge the solve-selector
        /// timer.
        /// </summary>
        internal static void CheckUnresolvedXlinks(
            TreeContent content, MessageManager messageManager, UpdateReport report)
        {
            int iStart = StatTimer.GetTime();

            Dictionary<string, Exception> unresolvedXlink = content.GetUnresolvedXlinks();

            if ((unresolvedXlink == null) || (unresolvedXlink.Count == 0))
            {
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerSolveSelector, iStart);
                return;
            }

            foreach (KeyValuePair<string, Exception> entry in unresolvedXlink)
            {
                messageManager.NotifyRawException(entry.Value, entry.Key);

                report.AddErrorLine(BuildUpdateReport.
                    UnresolvedXlinkError(entry.Value, entry.Key));
            }

            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerSolveSelector, iStart);
        }

        /// <summary>
        /// The cloaked-rules loader is null when the flags ask to update cloaked items. Otherwise
        /// it is built from the global config and the workspace path.
        /// </summary>
        static TreeContent GetSelectorTreeContent(
            WorkspaceInfo wkInfo, string path, WorkspaceSelector selector,
            UpdateFlags updFlags, ISelectorHandler selectorHandler)
        {
            string cmPath = GetCmPath(path, wkInfo.ClientPath);

            CloakedRulesLoader loader = UpdateFlagsReader.NeedUpdateCloaked(updFlags) ?
                null : new CloakedRulesLoader(GlobalConfig.Instance, wkInfo.ClientPath, true);

            // A null selector selects the overload that takes no selector argument. Both overloads
            // request READ_ALSO_CHANGED.
            if (selector == null)
            {
                return selectorHandler.GetWorkspaceSelectorCloakedContent(
                    wkInfo, cmPath, SelectorFlags.READ_ALSO_CHANGED, loader);
            }

            return selectorHandler.GetWorkspaceSelectorCloakedContent(
                wkInfo, selector, cmPath, SelectorFlags.READ_ALSO_CHANGED, loader);
        }

        static string GetCmPath(string path, string wksPath)
        {
            return WorkspacePath.ClientToCM(path, wksPath);
        }
    }
}
