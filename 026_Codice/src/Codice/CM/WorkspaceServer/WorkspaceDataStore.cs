/*
 * Reads and writes each workspace's metadata files (selector, transformer rules, workspace tree
 * and changed tree) and the shared list of known workspaces, through one lazily created instance.
 * Tree reads and writes go through a cross-process workspace lock, with a short timeout for reads
 * and a longer one for writes. When a tree read reports corruption, the error is logged and the
 * corrupt files are moved aside before the exception is rethrown. Saves write the new tree content
 * to temporary files and pass them to WorkspaceSecureCopy, which swaps them into place and rolls
 * back if that fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Codice;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Utils.Buffers;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceDataStore
    {
        /// <summary>
        /// Creates the instance on the first call; every later call returns that same object.
        /// </summary>
        public static WorkspaceDataStore Get()
        {
            if (mInstance == null)
            {
                mInstance = new WorkspaceDataStore();
            }

            return mInstance;
        }

        /// <summary>
        /// Saves the tree with no changed tree and no transformer rules, using a fresh item id
        /// sequencer and with the incremental tree update turned off, so the whole tree is
        /// serialized.
        /// </summary>
        public void SaveCollabWorkspaceContent(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkTreeNode,
            long changesetId)
        {
            SaveWorkspaceContent(wkInfo,
                WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.wktree"),
                WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.changes"),
                changesetId, wkTreeNode, null, new LocalItemIdSequencer(), null, false);
        }

        public void SaveSelector(WorkspaceInfo wkInfo, string selector)
        {
            string filename = WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.selector");

            // The false argument overwrites any existing selector file instead of appending to it.
            StreamWriter sw = new StreamWriter(filename, false);
            try
            {
                sw.Write(selector);
            }
            finally
            {
                sw.Close();
            }
        }

        public void SaveWorkspaceInfo(WorkspaceInfo wkInfo)
        {
            WorkspaceInfoDataStore.WriteWorkspaceInfo(wkInfo);
        }

        /// <summary>
        /// Deletes the known metadata files and subfolders one by one, then removes the metadata
        /// folder itself only when nothing is left in it, so any other entries in that folder are
        /// kept.
        /// </summary>
        public void RemoveWorkspace(WorkspaceInfo wkInfo)
        {
            string wkConfigDir = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);

            // A failure at any step ends the cleanup there without being reported, and the
            // remaining files stay in place.
            try
            {
                string cWkConfig = Path.Combine(wkConfigDir, "plastic.workspace");
                if (File.Exists(cWkConfig)) File.Delete(cWkConfig);

                string wkTreeFile = Path.Combine(wkConfigDir, "plastic.wktree");
                if (File.Exists(wkTreeFile)) File.Delete(wkTreeFile);

                string chTreeFile = Path.Combine(wkConfigDir, "plastic.changes");
                if (File.Exists(chTreeFile)) File.Delete(chTreeFile);

                string wkSelector = Path.Combine(wkConfigDir, "plastic.selector");
                if (File.Exists(wkSelector)) File.Delete(wkSelector);

                string pendingchangesSettings = Path.Combine(wkConfigDir, "plastic.fullycheckeddirectories");
                if (File.Exists(pendingchangesSettings)) File.Delete(pendingchangesSettings);

                string uiConfigDir = Path.Combine(wkConfigDir, "uisettings");
                if (Directory.Exists(uiConfigDir)) Directory.Delete(uiConfigDir, true);

                string changelistsDir = Path.Combine(wkConfigDir, "changelists");
                if (Directory.Exists(changelistsDir)) Directory.Delete(changelistsDir, true);

                string ctreesDir = Path.Combine(wkConfigDir, "cachedtrees");
                if (Directory.Exists(ctreesDir)) Directory.Delete(ctreesDir, true);

                string guidsDir = Path.Combine(wkConfigDir, "cachedguids");
                if (Directory.Exists(guidsDir)) Directory.Delete(guidsDir, true);

                string[] remainingFiles = Directory.GetFileSystemEntries(wkConfigDir, "*");
                if (remainingFiles.Length == 0) Directory.Delete(wkConfigDir);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Follows the same save path as the collab case, but the changed tree and the rules come
        /// from the caller; the incremental update stays off.
        /// </summary>
        public void SaveTestingWorkspaceContent(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkTree,
            TreeChangedNode chgTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules)
        {
            SaveWorkspaceContent(wkInfo,
                WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.wktree"),
                WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.changes"),
                loadedChangesetId, wkTree, chgTree, new LocalItemIdSequencer(), rules,
                false);
        }


        /// <summary>
        /// Returns the whole selector file text, or an empty string when the workspace has no
        /// selector file.
        /// </summary>
        internal string GetSelector(WorkspaceInfo wkInfo)
        {
            string filename = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.selector");
            if (!File.Exists(filename)) return string.Empty;

            TextReader tr = new StreamReader(filename);
            try
            {
                return tr.ReadToEnd();
            }
            finally
            {
                tr.Close();
            }
        }

        /// <summary>
        /// A missing rules file means no rules and yields an empty list, not an error.
        /// </summary>
        internal IList<TransformerRule> GetTransformerRules(WorkspaceInfo wkInfo)
        {
            string filename = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.transformerrules");
            if (!File.Exists(filename))
                return new List<TransformerRule>();

            return ReadRulesFromFile(filename);
        }

        /// <summary>
        /// Parses one rule per line as a rule name, a space, then its paths. Blank lines are
        /// skipped, and any malformed line throws NotSupportedException, so one bad line rejects
        /// the whole file. Example: 'mv /src "/new dir"' gives a move rule from /src to /new dir.
        /// </summary>
        public IList<TransformerRule> ReadRulesFromFile(string rulesFile)
        {
            IList<TransformerRule> result = new List<TransformerRule>();
            using (TextReader tr = new StreamReader(rulesFile))
            {
                string line;
                while ((line = tr.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line == string.Empty)
                        continue;

                    // The first space ends the rule name; a line with no space (index -1) or a
                    // name shorter than two characters is rejected before the name is checked.
                    int index = line.IndexOf(' ');
                    if (index < 2)
                    {
                        throw new NotSupportedException(
                            string.Format("The rule {0} is wrong", line));
                    }

                    string ruleName = line.Substring(0, index);

                    // Requires at least one character after the separating space.
                    if (line.Length < index + 2)
                    {
                        throw new NotSupportedException(
                            string.Format("The rule {0} is wrong", line));
                    }

                    List<string> paths = GetPathsFromLine(line.Substring(index + 1));

                    // Each rule kind checks its exact path count: one for rm and makeroot, two for
                    // mv. Any other rule name is rejected.
                    if (ruleName == "rm")
                    {
                        if (paths.Count != 1)
                            throw new NotSupportedException(
                                string.Format("The rule {0} is wrong", line));

                        result.Add(new TransformerDeleteRule(paths[0]));
                    }
                    else if (ruleName == "makeroot")
                    {
                        if (paths.Count != 1)
                            throw new NotSupportedException(
                                string.Format("The rule {0} is wrong", line));

                        result.Add(new TransformerMakeRootRule(paths[0]));
                    }
                    else if (ruleName == "mv")
                    {
                        if (paths.Count != 2)
                            throw new NotSupportedException(
                                string.Format("The rule {0} is wrong", line));

                        result.Add(new TransformerMoveRule(paths[0], paths[1]));
                    }
                    else
                        throw new NotSupportedException(
                            string.Format("The rule {0} is wrong", line));
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the text into paths. A double-quoted token becomes one path with its spaces kept;
        /// any other token ends at the next space. Example: '"/my dir" /b' matches /my dir at
        /// position 1, drops the 9 quoted characters and goes on with '/b', giving [/my dir, /b].
        /// </summary>
        static List<string> GetPathsFromLine(string line)
        {
            List<string> result = new List<string>();

            while (line.Length > 0)
            {
                Match m = Regex.Match(line, "\\\"(.*?)\\\"");
                string curPath;
                if (m.Success)
                {
                    curPath = m.Groups[1].ToString();
                    // The quoted match is used only when its text is found at position 1, just
                    // after an opening quote; otherwise the token is cut at the next space.
                    if (line.IndexOf(curPath) == 1)
                    {
                        // Skips the path plus its two quotes; Trim removes the separating spaces,
                        // so repeated spaces never produce empty paths.
                        line = line.Substring(curPath.Length + 2).Trim();
                        result.Add(curPath);
                        continue;
                    }
                }
                // An unquoted token runs to the next space; when no space is left, the rest of the
                // line is the last path.
                int index = line.IndexOf(' ');
                if (index > 0)
                {
                    result.Add(line.Substring(0, index));
                    line = line.Substring(index).Trim();
                }
                else
                {
                    result.Add(line);
                    line = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites the rules file with the string form of each rule, one per line.
        /// </summary>
        internal void SaveTransformerRules(WorkspaceInfo wkInfo,
            IList<TransformerRule> rules)
        {
            string filename = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.transformerrules");
            using (StreamWriter sw = new StreamWriter(filename))
            {
                foreach (TransformerRule rule in rules)
                    sw.WriteLine(rule);
            }
        }

        /// <summary>
        /// The list of known workspaces lives in one shared config file, not in any workspace's
        /// metadata folder.
        /// </summary>
        internal void SaveWorkspaces(IList workspaces)
        {
            AvailableWorkspacesDataStore.SaveWorkspaces(
                ConfigFileLocation.GetConfigFilePath("plastic.workspaces"),
                workspaces);
        }

        public List<WorkspaceInfo> GetWorkspaces()
        {
            return AvailableWorkspacesDataStore.GetWorkspaces(
                ConfigFileLocation.GetConfigFilePath("plastic.workspaces"));
        }

        /// <summary>
        /// Checks only that the workspace's plastic.workspace file exists; its content is not read.
        /// </summary>
        internal bool ExistWorkspaceFile(WorkspaceInfo wkInfo)
        {
            string filename = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.workspace");

            if (File.Exists(filename))
                return true;

            return false;
        }

        /// <summary>
        /// Reads only the loaded changeset id from the tree file while holding the lock, waiting at
        /// most READ_LOCK_TIMEOUT_MILLISECONDS to get it.
        /// </summary>
        internal long GetLoadedChangesetId(WorkspaceInfo wkInfo, string wkTreeFilePath)
        {
            WorkspaceTreeMultiProcessLock oLock = new WorkspaceTreeMultiProcessLock(wkInfo);

            oLock.AcquireLock(READ_LOCK_TIMEOUT_MILLISECONDS);
            try
            {
                return WorkspaceTreeDataStore
                    .ReadLoadedChangesetId(wkInfo, wkTreeFilePath,
                        FlexibleBufferPool.Shared);
            }
            catch (CmException ex)
            {
                // On a corrupt tree, logs the inner error and moves the tree and changes files
                // aside as .bak copies; the exception is still rethrown to the caller.
                if (ex.KeyMessage == "WKTREE_CORRUPT")
                {
                    WriteExternalLogFile.WriteCorruptionException(wkInfo, ex.InnerException);

                    TryToSaveCorruptWorkspaceContent(
                       wkInfo, wkTreeFilePath, WorkspaceConfigFile.InitPlasticWkConfigFile(
                           wkInfo, "plastic.changes"));
                }

                throw;
            }
            finally
            {
                oLock.ReleaseLock();
            }
        }

        /// <summary>
        /// Reads the workspace tree and then the changed tree while holding the workspace lock.
        /// Returns null when the tree file yields no workspace tree, and in that case the changed
        /// tree is not read.
        /// </summary>
        internal WorkspaceContent GetWorkspaceContent(
            WorkspaceInfo wkInfo,
            string wkTreeFilePath,
            string chgTreeFilePath,
            LocalItemIdSequencer localItemIdSequencer,
            IWorkspaceRevisionInfoCache cache)
        {
            WorkspaceTreeMultiProcessLock oLock = new WorkspaceTreeMultiProcessLock(wkInfo);

            oLock.AcquireLock(READ_LOCK_TIMEOUT_MILLISECONDS);
            try
            {
                WorkspaceTreeDataStore.Content treeContent =
                    WorkspaceTreeDataStore.ReadWorkspaceTreeContent(
                        wkInfo, wkTreeFilePath, cache, FlexibleBufferPool.Shared);
                if (treeContent.WorkspaceTree == null)
                    return null;

                return new WorkspaceContent()
                {
                    WkTree = treeContent.WorkspaceTree,
                    LoadedChangesetId = treeContent.LoadedChangesetId,
                    TransformerRules = treeContent.TransformerRules,
                    ChgTree = TreeChangedDataStore
                        .GetChangedTree(wkInfo, chgTreeFilePath, localItemIdSequencer)
                };
            }
            catch (CmException ex)
            {
                // Handles corruption the same way as GetLoadedChangesetId, but uses the caller's
                // changes file path.
                if (ex.KeyMessage == "WKTREE_CORRUPT")
                {
                    WriteExternalLogFile.WriteCorruptionException(wkInfo, ex.InnerException);

                    TryToSaveCorruptWorkspaceContent(
                        wkInfo, wkTreeFilePath, chgTreeFilePath);
                }

                throw;
            }
            finally
            {
                oLock.ReleaseLock();
            }
        }

        /// <summary>
        /// Writes the workspace tree and the changed tree and returns a stamp of the saved tree
        /// file. Dynamic workspaces write straight to the final files under one write lock. Other
        /// workspaces build temporary files and swap them in through
        /// WorkspaceSecureCopy.UpdateTrees.
        /// </summary>
        internal FileStamp SaveWorkspaceContent(
            WorkspaceInfo wkInfo,
            string wkTreeFilePath,
            string chgTreeFilePath,
            long loadedChangesetId,
            WorkspaceTreeNode wkTreeNode,
            TreeChangedNode chgTree,
            LocalItemIdSequencer localItemIdSequencer,
            IList<ExtendedTransformerRule> rules,
            bool bEnableUpdateWkTree)
        {
            WorkspaceTreeMultiProcessLock oLock = new WorkspaceTreeMultiProcessLock(wkInfo);

            if (IsDynamicWorkspace.Check(wkInfo))
            {
                // There is no "bEnableUpdateWkTree" in the dynamic wk case since,
                // when bEnableUpdateWkTree is true, everything (WkTree, ChgTree, etc).
                // is saved in-memory, so we don't go through this path.

                oLock.AcquireLock(WRITE_LOCK_TIMEOUT_MILLISECONDS);

                try
                {
                    WorkspaceTreeDataStore.SaveWorkspaceContentForDynamicWk(
                        wkTreeFilePath, wkTreeNode, loadedChangesetId,
                        rules, FlexibleBufferPool.Shared);

                    TreeChangedDataStore.SaveChangedTreeForDynamicWk(
                        wkInfo, chgTree, localItemIdSequencer);

                    return new FileStamp(wkTreeFilePath);
                }
                finally
                {
                    oLock.ReleaseLock();
                }
            }

            string newWkTreeDataFile = null;

            oLock.AcquireLock(WRITE_LOCK_TIMEOUT_MILLISECONDS);

            // When bEnableUpdateWkTree is false, the short-circuit skips
            // TryUpdateWorkspaceTreeOnTmpFile, so updated is false and a full save follows.
            bool updated;
            try
            {
                // "UpdateWorkspaceTreeOnTmpFile" will go through the workspace tree and
                // modify pieces that were moved/renamed/transformed/added/removed/...
                // if that works we will avoid serializing the whole workspace tree

                updated = bEnableUpdateWkTree && WorkspaceTreeDataStore
                    .TryUpdateWorkspaceTreeOnTmpFile(
                        wkInfo, wkTreeFilePath, wkTreeNode, loadedChangesetId, rules,
                        FlexibleBufferPool.Shared, out newWkTreeDataFile);
            }
            finally
            {
                // The lock is released before the full serialization and the changed-tree write,
                // so those steps run without holding it; it is taken again only for the final
                // swap.
                oLock.ReleaseLock();
            }

            // If "UpdateWorkspaceTreeOnTmpFile" couldn't do it, proceed doing the
            // whole serialization
            if (!updated)
            {
                newWkTreeDataFile = WorkspaceTreeDataStore.SaveWorkspaceContentOnTmpFile(
                    wkInfo, wkTreeNode, loadedChangesetId, rules,
                    FlexibleBufferPool.Shared);
            }

            // The changed tree always goes to its own temporary file, however the workspace tree
            // was written.
            string newChTreeDataFile = TreeChangedDataStore.SaveChangedTreeOnTmpFile(
                wkInfo, chgTree, localItemIdSequencer);

            oLock.AcquireLock(WRITE_LOCK_TIMEOUT_MILLISECONDS);

            try
            {
                // The swap keeps .old backups of the current files and restores them if moving
                // either new file into place fails.
                return WorkspaceSecureCopy.UpdateTrees(
                    wkInfo, newWkTreeDataFile, newChTreeDataFile,
                    wkTreeFilePath, chgTreeFilePath);
            }
            finally
            {
                oLock.ReleaseLock();
            }
        }

        /// <summary>
        /// Moves the whole metadata folder to the location computed for newPath; nothing is moved
        /// when both locations resolve to the same folder.
        /// </summary>
        internal void MoveWorkspace(WorkspaceInfo wkInfo, string newPath)
        {
            string oldPlasticFolder = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            // The new location is computed from a standard-type WorkspaceInfo built with the same
            // name and id.
            string newPlasticFolder = WorkspaceConfigFile.GetPlasticWkConfigPath(
                new WorkspaceInfo(wkInfo.Name, newPath, wkInfo.Id, WorkspaceInfo.Type.Standard));

            if (PathHelper.IsSamePath(oldPlasticFolder, newPlasticFolder))
            {
                return;
            }

            Directory.Move(oldPlasticFolder, newPlasticFolder);
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");

        /// <summary>
        /// Finds the workspace of the given path looking for the metadata folder inside the workspace,
        /// or in the registered workspaces list when the workspace metadata is stored outside
        /// the workspace folder
        /// </summary>
        internal WorkspaceInfo FindWorkspace(string path)
        {
            // With metadata kept outside workspaces, the registered workspaces are sorted by path
            // in descending order, so a nested workspace is tried before the one that contains it.
            // Example: for C:\wk\sub\f.txt with C:\wk and C:\wk\sub registered, C:\wk\sub comes
            // first and is returned.
            if (WorkspaceConfigFile.IsWorkspaceMetadataOutsideWorkspaceFolderEnabled())
            {
                List<WorkspaceInfo> wsInfos = GetWorkspaces();
                wsInfos.Sort(new WorkspacePathComparer());
                wsInfos.Reverse();

                foreach (WorkspaceInfo iWsInfo in wsInfos)
                {
                    if (PathHelper.IsContainedOn(path, iWsInfo.ClientPath))
                    {
                        return iWsInfo;
                    }
                }

                return null;
            }
            else
            {
                // Otherwise climbs from the path through its parents and returns the first folder
                // whose metadata folder holds a readable workspace file. A metadata folder whose
                // file can't be read is passed over, and the search keeps going upward.
                while (true)
                {
                    String wkConfigInsideWk = WorkspaceConfigFile.GetWkConfigFolderInsideWk(path);
                    if (Directory.Exists(wkConfigInsideWk))
                    {
                        WorkspaceInfo ret = WorkspaceInfoDataStore.ReadWorkspaceInfoFromMetadataFolder(
                            wkConfigInsideWk, path);
                        if (ret != null)
                        {
                            return ret;
                        }
                    }

                    path = Path.GetDirectoryName(path);
                    // Stops when the new path is empty or equals its own parent, which ends the
                    // climb once it passes the root.
                    bool pathEnded = path == "" || path == Path.GetDirectoryName(path);
                    if (pathEnded)
                    {
                        break;
                    }
                }

                return null;
            }
        }

        internal FileStamp GetWorkspaceSelectorStamp(WorkspaceInfo wkInfo)
        {
            return new FileStamp(
                WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, "plastic.selector"));
        }

        internal FileStamp GetWorkspacesStamp()
        {
            return new FileStamp(
                ConfigFileLocation.GetConfigFilePath("plastic.workspaces"));
        }

        /// <summary>
        /// Orders workspaces by client path, using the path comparison that PathHelper supplies.
        /// </summary>
        class WorkspacePathComparer : IComparer<WorkspaceInfo>
        {
            public int Compare(WorkspaceInfo x, WorkspaceInfo y)
            {
                return String.Compare(x.ClientPath, y.ClientPath, mStringComparison);
            }

            private StringComparison mStringComparison = PathHelper.GetPathComparison();
        }

        /// <summary>
        /// Collects the servers of persistent profiles whose connection type is automatic,
        /// lowercased with the invariant culture so names that differ only in case appear once.
        /// Returns an empty list when there are no profiles.
        /// </summary>
        List<string> GetProfileServers()
        {
            List<string> servers = new List<string>();

            ServerProfile[] profiles =
                CmConnection.Get().GetProfileManager().GetPersistentProfiles();

            if (profiles == null || profiles.Length == 0)
                return servers;

            foreach (ServerProfile profile in profiles)
            {
                if (profile.ConnectionType != ProfileConnectionType.Automatic)
                    continue;

                string serverLower = profile.Server.ToLowerInvariant();
                if (!servers.Contains(serverLower))
                    servers.Add(serverLower);
            }

            return servers;
        }

        /// <summary>
        /// A failure while moving corrupt files aside is only logged at debug level, so the caller
        /// goes on to rethrow the original corruption exception.
        /// </summary>
        static void TryToSaveCorruptWorkspaceContent(
            WorkspaceInfo wkInfo, string wkTreeFilePath, string chgTreeFilePath)
        {
            try
            {
                WorkspaceSecureCopy.SaveCorruptWorkspaceContent(
                    wkInfo, wkTreeFilePath, chgTreeFilePath);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("Workspace '{0}' corrupt content cannot be saved becuase of the error: {1}",
                    wkInfo.ClientPath, ex.Message);
            }
        }

        /// <summary>
        /// Reads wait up to 1 second for the workspace lock; writes wait up to 15 seconds.
        /// </summary>
        const int READ_LOCK_TIMEOUT_MILLISECONDS = 1000;
        const int WRITE_LOCK_TIMEOUT_MILLISECONDS = 15000;

        static WorkspaceDataStore mInstance = null;
    }
}
