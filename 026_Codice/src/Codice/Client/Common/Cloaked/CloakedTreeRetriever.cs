/*
 * Fetches a repository tree for a changeset, a branch head or a revision with cloaked paths
 * removed. It either asks the server to apply the combined workspace, client and global rules, or
 * downloads the plain tree and filters it on the client with TreeCloaker. Each public retriever
 * first builds a CloakedInfo through GetCloakedInfo, then tries the server-side call unless the
 * server is cached as old. A SERVER_ENCRYPTION_NEEDED error causes one retry with workspace rules
 * resolved on the client; a not-supported-method error marks the server as old and falls through
 * to the local path. Both static caches are shared by every call and thread, so one failure
 * changes the route later calls take for that server.
 */
using System;
using System.Collections.Generic;

using Codice.LogWrapper;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.Common.Cloaked
{
    public static class CloakedTreeRetriever
    {
        /// <summary>
        /// Returns the tree of changeset csetNumber under cmpath. The local path returns null when
        /// no tree is downloaded. Exceptions other than the encryption and not-supported cases
        /// propagate to the caller.
        /// </summary>
        public static TreeNode GetChangesetTree(
            string repMountPath,
            RepositoryInfo repInfo,
            long csetNumber,
            string cmpath,
            TreeOptions treeOptions,
            IItemHandler itemHandler,
            ICloakedRulesLoader rulesLoader)
        {
            // Client and global rules are loaded once here and reused by both the server call and
            // the local fallback. WkRules may stay null when the server can load the workspace
            // rules itself.
            CloakedInfo cloakedInfo = GetCloakedInfo(
                repMountPath, repInfo, cmpath, rulesLoader);

            // Skipped while the server is cached as old, so a call known to fail is not repeated
            // during the cache period.
            if (!cloakedInfo.IsOldServerVersion)
            {
                try
                {
                    return itemHandler.GetChangesetCloakedTree(
                        repInfo.Id, csetNumber, cmpath, treeOptions,
                        CombineRules(
                            cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                        repMountPath, cloakedInfo.Options).Data;
                }
                catch (Exception ex)
                {
                    // An encrypted server cannot read the workspace rules itself, so they are
                    // resolved on the client and the WkCloakedRulesFromClient flag tells the
                    // server they are included. An exception from this retry propagates to the
                    // caller.
                    if (HandleIsEncryptedServerException(repInfo.Server, ex))
                    {
                        cloakedInfo.Options = cloakedInfo.Options | CloakedOptions.WkCloakedRulesFromClient;
                        cloakedInfo.WkRules = GetCloakedRulesForServerWithEncryption(
                            repInfo, csetNumber, rulesLoader);

                        return itemHandler.GetChangesetCloakedTree(
                            repInfo.Id, csetNumber, cmpath, treeOptions,
                            CombineRules(
                                cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                            repMountPath, cloakedInfo.Options).Data;
                    }

                    // A not-supported-method error marks the server as old and falls through to
                    // the local download. Any other error is rethrown by the bare throw, which
                    // keeps its stack trace.
                    if (!HandleIsNotSupportedMethodException(repInfo.Server, ex))
                        throw;
                }
            }

            // Local fallback: download the uncloaked tree and apply the same combined rules on the
            // client.
            TreeNode tree = itemHandler.GetChangesetTree(
                repInfo.Id, csetNumber, cmpath, treeOptions).Data;

            if (tree == null)
                return null;

            // WkRules is null here only when GetCloakedInfo left it for the server to load. It
            // must be loaded now, or local cloaking would ignore the workspace rules.
            if (cloakedInfo.WkRules == null)
                cloakedInfo.WkRules = rulesLoader.GetWorkspaceRules();

            return TreeCloaker.CloakTree(
                cmpath, tree, repMountPath,
                CombineRules(
                    cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules));
        }

        /// <summary>
        /// Resolves the workspace rules to send to an encrypted server. For a real changeset it
        /// downloads the rules stored for that changeset. For -1, or when the download fails, it
        /// falls back to the local workspace rules, and a download failure is only logged.
        /// </summary>
        static List<string> GetCloakedRulesForServerWithEncryption(
            RepositoryInfo repInfo,
            long csetNumber,
            ICloakedRulesLoader rulesLoader)
        {
            if (csetNumber == -1)
                return rulesLoader.GetWorkspaceRules();

            try
            {
                return rulesLoader.DownloadRulesFromServer(repInfo, csetNumber);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error downloading the cloaked file from encrypted server: {0}{1}{2}",
                    ex.Message, Environment.NewLine, ex.StackTrace);

                // if it will fail just return the wklocal cloaked file
                return rulesLoader.GetWorkspaceRules();
            }
        }

        /// <summary>
        /// Same flow as GetChangesetTree, but for the last changeset of branch brId, and it returns
        /// the SelectorContent wrapper. It returns null when the serialized content is missing or,
        /// on the local path, when its tree is missing.
        /// </summary>
        public static SelectorContent GetBranchHeadTree(
            string repMountPath,
            RepositoryInfo repInfo,
            long brId,
            string cmpath,
            TreeOptions treeOptions,
            IItemHandler itemHandler,
            ICloakedRulesLoader rulesLoader)
        {
            CloakedInfo cloakedInfo = GetCloakedInfo(
                repMountPath, repInfo, cmpath, rulesLoader);

            if (!cloakedInfo.IsOldServerVersion)
            {
                try
                {
                    SerializedSelectorContent serializedSelectorContent =
                        itemHandler.GetLastChangesetCloakedTreeOnBranch(
                            repInfo.Id, brId, cmpath, treeOptions,
                            CombineRules(
                                cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                            repMountPath, cloakedInfo.Options);

                    return serializedSelectorContent == null ?
                        null : serializedSelectorContent.Data;
                }
                catch (Exception ex)
                {
                    if (HandleIsEncryptedServerException(repInfo.Server, ex))
                    {
                        // figure out the changeset to get the rules before looking
                        // for cloaked rules or we can exit from here and download the tree

                        ChangesetInfo branchChangesetInfo =
                            itemHandler.GetLastChangesetOnBranch(repInfo.Id, brId);

                        cloakedInfo.Options = cloakedInfo.Options | CloakedOptions.WkCloakedRulesFromClient;
                        // A branch with no changeset passes -1, which makes
                        // GetCloakedRulesForServerWithEncryption use the local workspace rules.
                        cloakedInfo.WkRules = GetCloakedRulesForServerWithEncryption(
                            repInfo, branchChangesetInfo != null ?
                            branchChangesetInfo.ChangesetId : -1,
                            rulesLoader);

                        SerializedSelectorContent serializedSelectorContent =
                            itemHandler.GetLastChangesetCloakedTreeOnBranch(
                                repInfo.Id, brId, cmpath, treeOptions,
                                CombineRules(
                                    cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                                repMountPath, cloakedInfo.Options);

                        return serializedSelectorContent == null ?
                            null : serializedSelectorContent.Data;
                    }

                    if (!HandleIsNotSupportedMethodException(repInfo.Server, ex))
                        throw;
                }
            }

            SerializedSelectorContent serializedSelectorContentOld =
                itemHandler.GetLastChangesetTreeOnBranch(
                    repInfo.Id, brId, cmpath, treeOptions);

            if (serializedSelectorContentOld == null)
                return null;

            SelectorContent selectorContent = serializedSelectorContentOld.Data;

            if (selectorContent == null || selectorContent.Tree == null)
                return null;

            if (cloakedInfo.WkRules == null)
                cloakedInfo.WkRules = rulesLoader.GetWorkspaceRules();

            // The cloaked tree replaces the original inside the same SelectorContent, so the rest
            // of its data is returned as downloaded.
            selectorContent.Tree = TreeCloaker.CloakTree(
                cmpath, selectorContent.Tree, repMountPath,
                CombineRules(
                    cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules));

            return selectorContent;
        }

        /// <summary>
        /// Same flow as GetChangesetTree, but for a revision spec. On an encrypted server the rules
        /// come from revSpec.changesetNumber, so -1 there selects the local workspace rules.
        /// </summary>
        public static TreeNode GetRevisionTree(
            string repMountPath,
            RepositoryInfo repInfo,
            RevSpec revSpec,
            string cmPath,
            TreeOptions treeOptions,
            IItemHandler itemHandler,
            ICloakedRulesLoader rulesLoader)
        {
            CloakedInfo cloakedInfo = GetCloakedInfo(
                repMountPath, repInfo, cmPath, rulesLoader);

            if (!cloakedInfo.IsOldServerVersion)
            {
                try
                {
                    return itemHandler.GetChangesetCloakedTreeForRevisionByRevSpec(
                        repInfo.Id, revSpec, cmPath, treeOptions,
                        CombineRules(
                            cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                        repMountPath, cloakedInfo.Options).Data;
                }
                catch (Exception ex)
                {
                    if (HandleIsEncryptedServerException(repInfo.Server, ex))
                    {
                        cloakedInfo.Options = cloakedInfo.Options | CloakedOptions.WkCloakedRulesFromClient;
                        cloakedInfo.WkRules = GetCloakedRulesForServerWithEncryption(
                            repInfo, revSpec.changesetNumber, rulesLoader);

                        return itemHandler.GetChangesetCloakedTreeForRevisionByRevSpec(
                            repInfo.Id, revSpec, cmPath, treeOptions,
                            CombineRules(
                                cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules),
                            repMountPath, cloakedInfo.Options).Data;
                    }

                    if (!HandleIsNotSupportedMethodException(repInfo.Server, ex))
                        throw;
                }
            }

            // On the local path, RevisionTreeRetriever does the tree loading.
            TreeNode tree = RevisionTreeRetriever.GetRevisionTree(
                repInfo.Id, revSpec, itemHandler, treeOptions);

            if (tree == null)
                return null;

            if (cloakedInfo.WkRules == null)
                cloakedInfo.WkRules = rulesLoader.GetWorkspaceRules();

            return TreeCloaker.CloakTree(
                cmPath, tree, repMountPath,
                CombineRules(
                    cloakedInfo.WkRules, cloakedInfo.ClientRules, cloakedInfo.GlobalRules));
        }

        /// <summary>
        /// Reapplies the full rule set to the xlink entries of a tree that is already built,
        /// loading workspace, client and global rules afresh each time. With an empty xlinkPaths it
        /// returns fullTree as is and loads no rules.
        /// </summary>
        public static TreeNode CloakXlinks(
            string repMountPath,
            RepositorySpec repSpec,
            string treeCmPath,
            TreeNode fullTree,
            List<string> xlinkPaths,
            ICloakedRulesLoader rulesLoader)
        {
            if (xlinkPaths.Count == 0)
                return fullTree;

            List<string> rules = CombineRules(
                rulesLoader.GetWorkspaceRules(),
                rulesLoader.GetClientRules(),
                rulesLoader.GetGlobalRules(repSpec));

            return TreeCloaker.CloakXlinksWithExceptionRules(
                treeCmPath, fullTree, repMountPath, xlinkPaths, rules);
        }

        /// <summary>
        /// Builds the state for one call: client and global rules always, workspace rules only when
        /// they must travel with the request. For an old server it loads the workspace rules at
        /// once, because only the local path will run, and Options keeps its default. Example:
        /// repMountPath "/" and cmPath "/" with unchanged workspace rules gives WkRules null and
        /// only the case flag. A mount at "/sub" instead sends the rules and adds
        /// WkCloakedRulesFromClient.
        /// </summary>
        static CloakedInfo GetCloakedInfo(
            string repMountPath, RepositoryInfo repInfo, string cmPath,
            ICloakedRulesLoader rulesLoader)
        {
            CloakedInfo result = new CloakedInfo();

            result.WkRules = null;
            result.ClientRules = rulesLoader.GetClientRules();
            result.GlobalRules = GetGlobalRules(repInfo, rulesLoader);
            result.IsOldServerVersion = mOldVersionServers.IsOldVersionServer(repInfo.Server);

            if (result.IsOldServerVersion)
            {
                result.WkRules = rulesLoader.GetWorkspaceRules();
                return result;
            }

            // Case-insensitive matching follows the local file system, so the server compares
            // paths the way the client would.
            result.Options = PathHelper.IsCaseInsensitiveFs() ?
                CloakedOptions.CaseInsensitiveMatching : CloakedOptions.None;

            if (repMountPath == "/" &&
                cmPath == "/" &&
                !rulesLoader.AreWorkspaceRulesLocallyChanged())
            {
                // When mounting at root and using the local cloaked file (root path)
                // There is no need to send the workspace rules to the server as the server
                // will load them from the same location when the trees are requested

                return result;
            }

            result.WkRules = rulesLoader.GetWorkspaceRules();
            result.Options = result.Options | CloakedOptions.WkCloakedRulesFromClient;
            return result;
        }

        /// <summary>
        /// Recognises only a CmException whose KeyMessage is SERVER_ENCRYPTION_NEEDED. In that case
        /// it records the server in the encrypted cache and returns true; otherwise it returns
        /// false and changes nothing.
        /// </summary>
        static bool HandleIsEncryptedServerException(string server, Exception e)
        {
            if (!(e is CmException))
                return false;

            CmException ce = (CmException)e;

            if (ce.KeyMessage != "SERVER_ENCRYPTION_NEEDED")
                return false;

            mLog.InfoFormat("The server '{0}' is encrypted, the workspace rules must be sent", server);

            mEncryptedServers.SetEncryptedServer(server);
            return true;
        }

        /// <summary>
        /// Marks the server as old for the cache period when the error reports an unsupported
        /// method, so the following calls skip the server-side attempt.
        /// </summary>
        static bool HandleIsNotSupportedMethodException(string server, Exception e)
        {
            if (NotSupportedMethod.IsNotSupportedMethodError(e))
            {
                mLog.InfoFormat(
                    "The server '{0}' doesn't support cloaked trees. Error: {1}{2}{3}",
                    server, e.Message, Environment.NewLine, e.StackTrace);

                mOldVersionServers.SetOldVersionServer(server);
                return true;
            }

            return false;
        }

        static List<string> GetGlobalRules(
            RepositoryInfo repInfo, ICloakedRulesLoader rulesLoader)
        {
            RepositorySpec repSpec = repInfo.GetRepSpec();

            return rulesLoader.GetGlobalRules(repSpec);
        }

        /// <summary>
        /// Concatenates the rules into a new list in workspace, client, global order. Only wkRules
        /// may be null; clientRules and globalRules must be non-null. Example: ["a"], [] and ["b"]
        /// give ["a", "b"].
        /// </summary>
        static List<string> CombineRules(
            List<string> wkRules, List<string> clientRules, List<string> globalRules)
        {
            List<string> result = new List<string>();

            if (wkRules != null &&
                wkRules.Count > 0)
                result.AddRange(wkRules);

            if (clientRules.Count > 0)
                result.AddRange(clientRules);

            if (globalRules.Count > 0)
                result.AddRange(globalRules);

            return result;
        }

        /// <summary>
        /// Mutable state for one call. The retrievers overwrite Options and WkRules when they
        /// switch to sending rules to an encrypted server.
        /// </summary>
        class CloakedInfo
        {
            internal List<string> WkRules;
            internal List<string> ClientRules;
            internal List<string> GlobalRules;

            internal CloakedOptions Options;
            internal bool IsOldServerVersion;
        }

        /// <summary>
        /// Static, so these caches are shared by all callers for the lifetime of the type; each
        /// cache does its own locking.
        /// </summary>
        static OldVersionServerCache mOldVersionServers = new OldVersionServerCache();
        static EncryptedServerCache mEncryptedServers = new EncryptedServerCache();
        static readonly ILog mLog = LogManager.GetLogger("CloakedTreeRetriever");
    }
}
