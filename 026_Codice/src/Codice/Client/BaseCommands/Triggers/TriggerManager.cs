/*
 * Runs client-side triggers around update, check-in, check-out, selector change and workspace
 * creation. Each Run method asks the trigger handler of the relevant server for the triggers of
 * one type and event, and returns early when the list is null or empty. Otherwise it fills a
 * TriggerExecutionBlock in three layers: standard variables (server, user, machine and configured
 * trigger variables), input lines (paths, selector text or updated items) plus event-specific
 * variables, and client variables (binary folder, workspace path, global config path). It then
 * passes triggers, block and a human-readable message to TriggerRunner.ExecuteClientSideTriggers.
 * After-update work is split so a caller can fetch the trigger list first and execute it later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using Codice.CM.Triggers;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Triggers
{
    public static class TriggerManager
    {
        /// <summary>
        /// Supplies the lines that after-update triggers receive as input; each string in the
        /// returned list is appended to the execution block as one input line.
        /// </summary>
        public interface IUpdatedItems
        {
            List<string> GetUpdatedItemsReport();
        }

        public static void RunBeforeUpdateTriggers(
            RepositoryInfo repInfo,
            string path,
            long srcCsetId,
            long dstCsetId)
        {
            // A null repository means no server to ask, so no trigger runs and no error is raised.
            if (repInfo == null)
                return;

            ITriggerHandler triggerHandler = CmConnection.Get().GetTriggerHandler(repInfo.Server);

            TriggerInfo[] triggers = triggerHandler.GetTriggerList(
                EnumTriggerType.update,
                EnumTriggerEventType.before);

            if (triggers == null || triggers.Length == 0)
                return;

            // The message carries the current user's SEID data alongside the repository, path and
            // both changeset ids.
            HumanReadableMessage parentMsgs = TriggerMessage.ForBeforeUpdate(
                repInfo,
                path,
                srcCsetId,
                dstCsetId,
                UserInfo.Get().GetCurrentSEID().Data);

            TriggerRunner.ExecuteClientSideTriggers(
                EnumTriggerEventType.before,
                triggers,
                GetUpdateExecutionBlock(
                    EnumTriggerEventType.before,
                    path,
                    repInfo,
                    srcCsetId,
                    dstCsetId),
                parentMsgs);
        }

        /// <summary>
        /// Convenience wrapper that fetches the after-update triggers and runs them at once; a null
        /// list from the fetch is treated like an empty one.
        /// </summary>
        public static void RunAfterUpdateTriggers(
            RepositoryInfo repInfo,
            string path,
            IUpdatedItems updatedItems,
            long srcCsetId,
            long dstCsetId)
        {
            TriggerInfo[] triggerInfoList = GetAfterUpdateTriggers(repInfo);

            ExecuteAfterUpdateTriggers(
                repInfo, path, updatedItems, srcCsetId, dstCsetId, triggerInfoList);
        }

        /// <summary>
        /// Returns null when repInfo is null, otherwise the server's after-update list, which may
        /// itself be null or empty.
        /// </summary>
        public static TriggerInfo[] GetAfterUpdateTriggers(
            RepositoryInfo repInfo)
        {
            if (repInfo == null)
                return null;

            ITriggerHandler triggerHandler = CmConnection.Get().GetTriggerHandler(repInfo.Server);

            return triggerHandler.GetTriggerList(
                EnumTriggerType.update,
            EnumTriggerEventType.after);
        }

        /// <summary>
        /// Takes the trigger list as a parameter so it can be fetched before the update and
        /// executed afterwards; with no triggers it returns before touching the workspace or the
        /// report.
        /// </summary>
        public static void ExecuteAfterUpdateTriggers(
            RepositoryInfo repInfo,
            string path,
            IUpdatedItems updatedItems,
            long srcCsetId,
            long dstCsetId,
            TriggerInfo[] triggers)
        {
            if (triggers == null || triggers.Length == 0)
                return;

            TriggerExecutionBlock execBlock = GetUpdateExecutionBlock(
                EnumTriggerEventType.after,
                path,
                repInfo,
                srcCsetId,
                dstCsetId);

            // The report is requested only here, after the shared update variables are set, so
            // building it costs nothing when no trigger exists.
            if (updatedItems != null)
            {
                foreach(string updatedItemLine in updatedItems.GetUpdatedItemsReport())
                    execBlock.Input.Add(updatedItemLine);
            }

            // The workspace is looked up from the update path only to put its name in the message.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path);

            HumanReadableMessage parentMsgs = TriggerMessage.ForAfterUpdate(
                repInfo,
                path,
                srcCsetId,
                dstCsetId,
                UserInfo.Get().GetCurrentSEID().Data,
                wkInfo.Name);

            TriggerRunner.ExecuteClientSideTriggers(
                EnumTriggerEventType.after,
                triggers,
                execBlock,
                parentMsgs);
        }

        /// <summary>
        /// Serves both before and after check-in events; repInfo comes from ciData and is
        /// dereferenced without a null check, so ciData must carry a repository.
        /// </summary>
        internal static void RunCheckInTriggers(
            EnumTriggerType triggerType,
            EnumTriggerEventType eventtype,
            string comment,
            CheckinData ciData,
            CheckinResult result)
        {
            RepositoryInfo repInfo = ciData.RepInfo;

            TriggerInfo[] triggers =
                CmConnection.Get().GetTriggerHandler(repInfo.Server).
                    GetTriggerList(triggerType, eventtype);

            if (triggers == null || triggers.Length == 0)
                return;

            // Every path with a check-in status becomes one input line for the trigger.
            List<string> pathList =
                CheckinTreeWalker.GetPathsWithStatus(ciData);

            // Check-in blocks use an empty object name; the repository name identifies the target.
            TriggerExecutionBlock execBlock = new TriggerExecutionBlock(
                triggerType,
                eventtype,
                string.Empty,
                repInfo.Name);

            AddStandardVariableBlock(execBlock, repInfo.Server);

            foreach (string path in pathList)
                execBlock.Input.Add(path);

            execBlock.Variables.Add("PLASTIC_COMMENT", comment);

            AddClientTriggerVariablesBlock(execBlock, ciData.WkInfo, repInfo.Server);

            // Before check-in, triggers see the pending merge links of the whole check-in tree.
            if (eventtype == EnumTriggerEventType.before)
            {
                execBlock.Variables.Add("PLASTIC_PENDING_MERGE_LINKS",
                    SerializePendingMergeLinks(
                        ciData));
            }

            // After check-in, the changeset id and merge links are added only when a result
            // exists; with a null result neither variable is set.
            if (eventtype == EnumTriggerEventType.after && result != null)
            {
                execBlock.Variables.Add("PLASTIC_CHANGESET",
                    result.LastCreatedChangesetId.ToString());

                execBlock.Variables.Add("PLASTIC_MERGE_LINKS",
                    SerializePendingMergeLinks(
                        ciData));
            }

            // The working branch is used only for the message; when it cannot be resolved an empty
            // name is passed.
            BranchInfo workingBranch = CmConnection.Get().
                GetWorkspaceTreeHandler().
                    TryGetWorkingBranch(ciData.WkInfo, ciData.Mount);

            string workingBranchStr = workingBranch != null
                ? workingBranch.BranchName
                : string.Empty;

            HumanReadableMessage parentMsgs = TriggerMessage.ForCheckIn(
                eventtype,
                comment,
                result,
                repInfo,
                UserInfo.Get().GetCurrentSEID().Data,
                workingBranchStr);

            TriggerRunner.ExecuteClientSideTriggers(
                eventtype,
                triggers,
                execBlock,
                parentMsgs);
        }

        /// <summary>
        /// Paths may span several repositories, so triggers run once per repository that has both
        /// paths and triggers.
        /// </summary>
        internal static void RunCheckOutTriggers(
            EnumTriggerType triggerType,
            EnumTriggerEventType eventtype,
            string comment,
            IList<string> paths)
        {
            Dictionary<RepositorySpec, IList<string>> pathsByRepository =
                PathsRepositoryClassifier.GetPathsByRepository(paths);

            // A null grouping stops the whole method; an empty grouping simply runs the loop zero
            // times.
            if (pathsByRepository == null)
                return;

            // The workspace is resolved from the first path and shared by every repository's
            // block.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(paths[0]);

            foreach (RepositorySpec repSpec in pathsByRepository.Keys)
            {
                IList<string> wkspacePaths = null;
                pathsByRepository.TryGetValue(repSpec, out wkspacePaths);

                // A repository whose path list is missing or empty gets no block and no trigger
                // run.
                if (wkspacePaths == null || wkspacePaths.Count == 0)
                    continue;

                TriggerInfo[] triggers =
                    CmConnection.Get().GetTriggerHandler(repSpec.Server).
                        GetTriggerList(triggerType, eventtype);

                // A repository with no triggers is skipped, and the remaining repositories are
                // still processed.
                if (triggers == null || triggers.Length == 0)
                    continue;

                TriggerExecutionBlock execBlock = new TriggerExecutionBlock(
                    triggerType,
                    eventtype,
                    string.Empty,
                    repSpec.Name);

                AddStandardVariableBlock(execBlock, repSpec.Server);

                foreach (string path in wkspacePaths)
                    execBlock.Input.Add(path);

                execBlock.Variables.Add("PLASTIC_COMMENT", comment);
                AddClientTriggerVariablesBlock(execBlock, wkInfo, repSpec.Server);

                // Check-out has no merge links, so the before-event variable is built from an
                // empty array, still tagged with this repository's name and server.
                if (eventtype == EnumTriggerEventType.before)
                {
                    execBlock.Variables.Add(
                        "PLASTIC_PENDING_MERGE_LINKS",
                        PendingMergeLinkStringSerializer.ConvertMergeLinksToString(
                            new PendingMergeLink[0],
                            repSpec.Name,
                            repSpec.Server));
                }

                    // The message receives the full path list, not only this repository's subset.
                    HumanReadableMessage parentMsgs = TriggerMessage.ForCheckOut(
                        eventtype,
                        comment,
                        paths,
                        repSpec,
                        UserInfo.Get().GetCurrentSEID().Data);

                TriggerRunner.ExecuteClientSideTriggers(
                    eventtype,
                    triggers,
                    execBlock,
                    parentMsgs);
            }
        }

        /// <summary>
        /// The server comes from the repository named in the selector, or from the client's default
        /// server when none can be resolved; an empty server means no triggers run.
        /// </summary>
        internal static void RunSetSelectorTriggers(
            EnumTriggerEventType eventtype, WorkspaceInfo wkInfo, string selector)
        {
            RepositorySpec repSpec = GetRepSpecFromSelector(selector);
            string server = repSpec == null ? GetDefaultServer() : repSpec.Server;
            if (string.IsNullOrEmpty(server))
                return;

            TriggerInfo[] triggers =
                CmConnection.Get().GetTriggerHandler(server).
                    GetTriggerList(EnumTriggerType.setselector, eventtype);

            if (triggers == null || triggers.Length == 0)
                return;

            // Selector blocks use an empty object name and an empty repository name when the
            // selector named no repository.
            TriggerExecutionBlock execBlock = new TriggerExecutionBlock(
                EnumTriggerType.setselector,
                eventtype,
                string.Empty,
                repSpec == null ? string.Empty : repSpec.Name);

            AddStandardVariableBlock(execBlock, server);

            execBlock.Variables.Add("PLASTIC_WORKSPACE_NAME", wkInfo.Name);
            execBlock.Variables.Add("PLASTIC_WORKSPACE_PATH", wkInfo.ClientPath);
            AddClientTriggerVariablesBlock(execBlock, wkInfo, server);

            // The selector text itself is the only input line.
            execBlock.Input.Add(selector);

            HumanReadableMessage parentMsgs = TriggerMessage.ForSetSelector(
                eventtype,
                selector,
                UserInfo.Get().GetCurrentSEID().Data);

            TriggerRunner.ExecuteClientSideTriggers(
                eventtype,
                triggers,
                execBlock,
                parentMsgs);
        }

        /// <summary>
        /// Resolves the server like RunSetSelectorTriggers; the workspace name becomes the block's
        /// object name.
        /// </summary>
        internal static void RunCreateWorkspaceTriggers(
            EnumTriggerEventType eventtype, WorkspaceInfo wkInfo, string selector)
        {
            RepositorySpec repSpec = GetRepSpecFromSelector(selector);
            string server = repSpec == null ? GetDefaultServer() : repSpec.Server;
            if (string.IsNullOrEmpty(server))
                return;

            TriggerInfo[] triggers =
                CmConnection.Get().GetTriggerHandler(server).
                    GetTriggerList(EnumTriggerType.mkworkspace, eventtype);

            if (triggers == null || triggers.Length == 0)
                return;

            string repName = repSpec == null ? string.Empty : repSpec.Name;

            TriggerExecutionBlock execBlock = new TriggerExecutionBlock(
                EnumTriggerType.mkworkspace,
                eventtype,
                wkInfo.Name,
                repName);

            AddStandardVariableBlock(execBlock, server);

            execBlock.Variables.Add("PLASTIC_WORKSPACE_NAME", wkInfo.Name);
            execBlock.Variables.Add("PLASTIC_WORKSPACE_PATH", wkInfo.ClientPath);
            // Marks the workspace as non-dynamic, the counterpart of
            // RunCreateDynamicWorkspaceTriggers setting "true".
            execBlock.Variables.Add("PLASTIC_WORKSPACE_DYNAMIC", "false");
            AddClientTriggerVariablesBlock(execBlock, wkInfo, server);

            HumanReadableMessage parentMsgs = TriggerMessage.ForCreateWorkspace(
                eventtype,
                wkInfo,
                UserInfo.Get().GetCurrentSEID().Data,
                repName,
                server);

            TriggerRunner.ExecuteClientSideTriggers(
                eventtype,
                triggers,
                execBlock,
                parentMsgs);
        }

        /// <summary>
        /// The server and repository come from the initial tree spec, which must be non-null; a
        /// null repSpec inside it falls back to the default server and an empty repository name.
        /// </summary>
        internal static void RunCreateDynamicWorkspaceTriggers(
            EnumTriggerEventType eventType,
            WorkspaceInfo wkInfo, RepObjectSpec initialTreeSpec, string initialTreeSpecStr)
        {
            string server =
                initialTreeSpec.repSpec == null
                    ? GetDefaultServer() : initialTreeSpec.repSpec.Server;

            if (string.IsNullOrEmpty(server))
                return;

            TriggerInfo[] triggers =
                CmConnection.Get().GetTriggerHandler(server).
                    GetTriggerList(EnumTriggerType.mkworkspace, eventType);

            if (triggers == null || triggers.Length == 0)
                return;

            string repName =
                initialTreeSpec.repSpec == null
                    ? string.Empty : initialTreeSpec.repSpec.Name;

            TriggerExecutionBlock execBlock = new TriggerExecutionBlock(
                EnumTriggerType.mkworkspace,
                eventType,
                wkInfo.Name,
                repName);

            AddStandardVariableBlock(execBlock, server);

            execBlock.Variables.Add("PLASTIC_WORKSPACE_NAME", wkInfo.Name);
            execBlock.Variables.Add("PLASTIC_WORKSPACE_PATH", wkInfo.ClientPath);
            execBlock.Variables.Add("PLASTIC_WORKSPACE_DYNAMIC", "true");
            // Passes the tree spec text as given by the caller, not a value rebuilt from
            // initialTreeSpec.
            execBlock.Variables.Add(
                "PLASTIC_WORKSPACE_INITIAL_TREE_SPEC", initialTreeSpecStr);

            AddClientTriggerVariablesBlock(execBlock, wkInfo, server);

            HumanReadableMessage parentMsgs = TriggerMessage.ForCreateDynamicWorkspace(
                eventType,
                wkInfo,
                UserInfo.Get().GetCurrentSEID().Data,
                repName,
                server);

            TriggerRunner.ExecuteClientSideTriggers(
                eventType,
                triggers,
                execBlock,
                parentMsgs);
        }

        /// <summary>
        /// Shared by before- and after-update runs; the update path is both the object name and
        /// PLASTIC_UPDATE_PATH. Example: updating from changeset 10 to 25 sets
        /// PLASTIC_INITIAL_CHANGESET "10", PLASTIC_FINAL_CHANGESET "25" and PLASTIC_FINAL_BRANCH to
        /// the branch holding changeset 25.
        /// </summary>
        static TriggerExecutionBlock GetUpdateExecutionBlock(
            EnumTriggerEventType eventtype,
            string path,
            RepositoryInfo repInfo,
            long srcCsetId,
            long dstCsetId)
        {
            TriggerExecutionBlock execBlock = 
                new TriggerExecutionBlock(
                    EnumTriggerType.update,
                    eventtype,
                    path,
                    repInfo.Name);

            AddStandardVariableBlock(execBlock, repInfo.Server);

            execBlock.Variables.Add("PLASTIC_UPDATE_PATH", path);
            execBlock.Variables.Add("PLASTIC_INITIAL_CHANGESET", srcCsetId.ToString());
            execBlock.Variables.Add("PLASTIC_FINAL_CHANGESET", dstCsetId.ToString());

            execBlock.Variables.Add("PLASTIC_FINAL_BRANCH", 
                GetBranchNameFromChangesetId(repInfo, dstCsetId));

            AddClientTriggerVariablesBlock(execBlock, 
                GetWorkspaceFromPath(path), repInfo.Server);

            return execBlock;
        }

        /// <summary>
        /// Two server lookups: changeset to branch id, then branch id to name; a negative id skips
        /// both, and a missing changeset or branch yields an empty string instead of an error.
        /// </summary>
        static string GetBranchNameFromChangesetId(RepositoryInfo repInfo, long changesetId)
        {
            if (changesetId < 0)
                return string.Empty;
   
            ChangesetInfo csetInfo = CmConnection.Get().GetItemHandler(
                repInfo.Server).GetChangesetInfo(
                    repInfo.Id, changesetId);

            if (csetInfo == null)
                return string.Empty;

            BranchInfo brInfo = CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, csetInfo.BranchId);

            if (brInfo == null)
                return string.Empty;

            return brInfo.BranchName;
        }

        static WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            return wkHandler.GetWorkspaceFromPath(path);
        }

        /// <summary>
        /// Only unreachable-server errors are turned into a false result with a null repInfo; any
        /// other exception is rethrown unchanged.
        /// </summary>
        internal static bool TryGetServerFromPath(string path, out RepositoryInfo repInfo)
        {
            try
            {
                repInfo = GetServerFromPath(path, true);
                return true;
            }
            catch (Exception e)
            {
                if (!CmSocketError.IsUnreachableServerError(e))
                    throw;

                repInfo = null;
                return false;
            }
        }

        static RepositoryInfo GetServerFromPath(string path, bool bHasToClearRepCache)
        {
            IWorkspaceTreeHandler workspaceTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            // When asked, the repository spec resolver is invalidated before the lookup, so the
            // path is resolved without earlier resolver state.
            if (bHasToClearRepCache)
                RepositorySpecResolverProvider.Invalidate();

            return workspaceTreeHandler.GetRepositoryFromPath(path);
        }

        static string GetDefaultServer()
        {
            return ClientConfig.Get().GetDefaultServer();
        }

        /// <summary>
        /// Parses the selector and builds a repository spec from the first selector entry's name;
        /// null text results, missing entries, an empty name or any exception all give null, which
        /// callers treat as a signal to use the default server.
        /// </summary>
        static RepositorySpec GetRepSpecFromSelector(string selector)
        {
            try
            {
                ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();
                var wkSelector = selectorHandler.GetSelectorFromText(selector, false);

                if (wkSelector == null || wkSelector.Selectors == null
                    || wkSelector.Selectors.Length == 0)
                {
                    return null;
                }

                string repositoryName = wkSelector.Selectors[0].name;
                if (string.IsNullOrEmpty(repositoryName))
                    return null;

                SpecGenerator specGenerator = new SpecGenerator();
                var repSpec = specGenerator.GenRepositorySpec(false, repositoryName);
                return repSpec == null ? null : repSpec;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Fixed values go into Variables, while configured trigger variables go into
        /// TriggerVariables; a configured name already present is skipped, so the first occurrence
        /// wins, e.g. X=a then X=b leaves X=a.
        /// </summary>
        static void AddStandardVariableBlock(TriggerExecutionBlock block, string server)
        {
            block.Variables.Add("PLASTIC_SERVER", server);

            block.Variables.Add("PLASTIC_USER", UserInfo.Get().GetCurrentSEID().Data);
            block.Variables.Add("PLASTIC_CLIENTMACHINE", CmEnvironment.MachineName);

            TriggerVariable[] tvars = ClientConfig.Get().GetTriggerVariables();
            if (tvars == null || tvars.Length == 0)
                return;

            foreach (TriggerVariable var in tvars)
            {
                if (block.TriggerVariables.ContainsKey(var.name))
                    continue;

                block.TriggerVariables.Add(var.name, var.value);
            }
        }

        /// <summary>
        /// Must run after AddStandardVariableBlock in every caller; wkInfo is dereferenced, so a
        /// workspace is required even for update paths.
        /// </summary>
        static void AddClientTriggerVariablesBlock(
            TriggerExecutionBlock block, WorkspaceInfo wkInfo, string server)
        {
            block.TriggerVariables.Add("PLASTIC_BIN_PATH", GetClientExecutionPath());
            block.TriggerVariables.Add("WKSPACE_PATH", wkInfo.ClientPath);

            // The global config path is derived from the server's own folder, so each server gets
            // its own location.
            block.TriggerVariables.Add("GLOBAL_CONFIG_PATH",
                GlobalConfigPath.GetServerConfigWorkspacePath(
                    GlobalConfigPath.GetServerFolder(server)));
        }

        static string GetClientExecutionPath()
        {
            // The folder of the running assembly is exposed to triggers as PLASTIC_BIN_PATH.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Flattens merge links from a check-in tree into one string, joining segments with ";".
        /// Example: a root with links A and a child with links B gives "A;B".
        /// </summary>
        static string SerializePendingMergeLinks(CheckinData ciData)
        {
            StringBuilder sb = new StringBuilder();
            SerializPendingMergeLinks(ciData, sb);
            return sb.ToString();
        }

        static void SerializPendingMergeLinks(
            CheckinData ciData, StringBuilder sb)
        {
            // A node with no pending merge links returns here before its children are visited, so
            // links below it are not included.
            if (ciData.PendingMergeLinks == null || ciData.PendingMergeLinks.Length == 0)
                return;

            // The separator is added only between segments, so the first segment starts without
            // one.
            if (sb.Length > 0)
                sb.Append(";");

            sb.Append(PendingMergeLinkStringSerializer.ConvertMergeLinksToString(
                ciData.PendingMergeLinks, ciData.RepInfo.Name, ciData.RepInfo.Server));

            // Children are walked depth-first after their parent, keeping parent links ahead of
            // child links.
            foreach (CheckinData childData in ciData.Children)
                SerializPendingMergeLinks(childData, sb);
        }
    }
}
