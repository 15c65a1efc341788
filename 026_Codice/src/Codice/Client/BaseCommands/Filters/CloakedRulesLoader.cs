/*
 * Supplies cloaked rules from three sources: the server's global configuration for a repository,
 * the client configuration file, and the workspace's own cloaked.conf. Each source is loaded at
 * most once per instance and then cached. A leading "$workspace" is stripped from every rule. The
 * class also reports whether the workspace rules file differs from its checked-in state, and it
 * can fetch the rules file as stored in a given changeset.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Filters
{
    public class CloakedRulesLoader : ICloakedRulesLoader
    {
        public CloakedRulesLoader(
            IGlobalConfig globalConfig,
            string wkPath,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            mGlobalConfig = globalConfig;
            mWkPath = wkPath;
            mbAllowDownloadGlobalConfigFromServer = bAllowDownloadGlobalConfigFromServer;
        }

        /// <summary>
        /// Once loaded, the rules are cached. When global config is not available for the
        /// repository's server, an empty list is returned without caching it, so later calls check
        /// availability again.
        /// </summary>
        List<string> ICloakedRulesLoader.GetGlobalRules(RepositorySpec repSpec)
        {
            if (mGlobalRules != null)
                return mGlobalRules;

            if (!mGlobalConfig.IsGlobalConfigAvailable(repSpec.Server))
                return new List<string>(0);

            string globalConfigFilePath = mGlobalConfig.GetGlobalConfigFileNameForRepository(
                repSpec,
                "workspacetree",
                CloakedFilesFilter.PATTERNS_FILE_NAME,
                mbAllowDownloadGlobalConfigFromServer);

            mGlobalRules = LoadRules(globalConfigFilePath);
            return mGlobalRules;
        }

        List<string> ICloakedRulesLoader.GetClientRules()
        {
            if (mClientRules != null)
                return mClientRules;

            string clientGlobalRulesFile = ConfigFileLocation.GetConfigFilePath(
                CloakedFilesFilter.PATTERNS_FILE_NAME);

            mClientRules = LoadRules(clientGlobalRulesFile);
            return mClientRules;
        }

        List<string> ICloakedRulesLoader.GetWorkspaceRules()
        {
            if (mWkRules != null)
                return mWkRules;

            string filePath = GetWorkspaceRulesPath(mWkPath);

            mWkRules = LoadRules(filePath);
            return mWkRules;
        }

        /// <summary>
        /// Returns false when no workspace rules file exists. Returns true when the file exists but
        /// the workspace tree has no node for it. Otherwise ChangedFileChecker compares the file
        /// with the node's local info.
        /// </summary>
        bool ICloakedRulesLoader.AreWorkspaceRulesLocallyChanged()
        {
            string filePath = GetWorkspaceRulesPath(mWkPath);
            if (!File.Exists(filePath))
                return false;

            WorkspaceTreeNode rulesFileNode = CmConnection.Get()
                .GetWorkspaceTreeHandler().GetWorkspaceTree(filePath);

            // Could not get the workspace tree representation of the rules file
            // Probably the file is not checked in, so we assume it is new
            if (rulesFileNode == null)
                return true;

            return ChangedFileChecker.IsChanged(
                rulesFileNode.LocalInfo, filePath, true);
        }

        /// <summary>
        /// Reads the pattern lines and cleans each rule in place; the list returned is the same one
        /// FilterReader produced.
        /// </summary>
        static List<string> LoadRules(string rulesFilePath)
        {
            List<string> rules = FilterReader.ReadPatternLines(rulesFilePath);

            for (int i = 0; i < rules.Count; i++)
                rules[i] = CloakedRuleCleaner.CleanCloakedRule(rules[i]);

            return rules;
        }

        static string GetWorkspaceRulesPath(string wkPath)
        {
            return Path.Combine(wkPath, CloakedFilesFilter.PATTERNS_FILE_NAME);
        }

        /// <summary>
        /// Looks up /cloaked.conf at the repository root in the changeset tree; a missing node, or
        /// a node without data, gives an empty list.
        /// </summary>
        public List<string> DownloadRulesFromServer(RepositoryInfo repInfo, long csetId)
        {
            Codice.CM.Interfaces.IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            SerializedTreeNode node = itemHandler.GetChangesetTree(
                repInfo.Id,
                csetId,
                "/" + CloakedFilesFilter.PATTERNS_FILE_NAME,
                TreeOptions.None);

            if (node == null || node.Data == null)
                return new List<string>();

            // The revision is downloaded to a temporary file and parsed there. The finally block
            // deletes the file whether or not the download or the parsing succeeds.
            string filePath = TempPath.GetTempFilePath();
            try
            {
                FileDownloader downloader = new FileDownloader();
                downloader.Download(itemHandler, repInfo.GetRepSpec(), node.Data.RevInfo, filePath);
                downloader.DownloadAll();

                return LoadRules(filePath);
            }
            finally
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }

        /// <summary>
        /// These fields stay null until the first load. After that, the same list, even an empty
        /// one, is returned by reference, so a caller that changes it also changes the cache.
        /// </summary>
        List<string> mGlobalRules;
        List<string> mClientRules;
        List<string> mWkRules;

        readonly string mWkPath;
        readonly IGlobalConfig mGlobalConfig;
        readonly bool mbAllowDownloadGlobalConfigFromServer;
    }
}
