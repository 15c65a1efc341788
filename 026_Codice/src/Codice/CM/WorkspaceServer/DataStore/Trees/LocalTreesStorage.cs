/*
 * Caches serialized trees as files in a "cachedtrees" folder inside the workspace configuration
 * folder, one file named prefix plus changeset id, with the prefix derived from the mount point
 * id. Saving deletes every file with the same mount prefix before writing, so a successful save
 * leaves just that mount's newest tree. Loading first tries the mount-named file and otherwise
 * moves a file named by repository GUID into the mount-named location. A read error returns null
 * and keeps the file, while content rejected by LocalTreeSerializator returns null and deletes the
 * file. All public operations except the size check hold one static lock.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Trees
{
    public static class LocalTreesStorage
    {
        public static void SaveTree(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            long csetId,
            string rootCmPath,
            TreeNode tree)
        {
            // The lock spans cleaning and writing so no load can observe the folder between
            // deleting old trees and creating the new one.
            lock (mLock)
            {
                string mountPrefix = GetMountPrefix(mountId);
                // Deletes every file starting with the mount prefix, including trees for other
                // changesets, before the new one is written.
                CleanExistingCachedTrees(wkInfo, mountPrefix);

                string filePath = GetFilePath(wkInfo, mountPrefix, csetId);

                // Write failures are only logged; the caller is not told the tree wasn't cached.
                try
                {
                    SaveTree(filePath, rootCmPath, tree);
                    mLog.InfoFormat("Saved file tree: {0}", filePath);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("The file {0} couldn't be written: Error: {1}", filePath, ex.Message);
                    mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
                }
            }
        }

        public static MountTreeContent<TreeNode> LoadAsTreeNode(
            WorkspaceInfo wkInfo, 
            MountPointId mountId,
            RepositoryInfo repInfo,
            long csetId,
            string rootCmPath)
        {
            lock (mLock)
            {
                string filePath = GetExistingTreePath(wkInfo, mountId, repInfo, csetId);

                // Null means neither a mount-named nor a repository-named file exists for this
                // changeset.
                if (filePath == null)
                    return null;

                MountTreeContent<TreeNode> result;

                try
                {
                    result = ReadAsTreeNode(rootCmPath, filePath);
                    mLog.InfoFormat("Read file tree (treenode): {0}", filePath);
                }
                catch (Exception ex)
                {
                    // Read errors return null without deleting the file, unlike the
                    // invalid-content case below.
                    LogAccessError(mountId, csetId, ex);
                    return null;
                }

                // Null from the serializer means a version or root path mismatch, so the file is
                // deleted and will not be tried again.
                if (result == null)
                {
                    LogNotValidContent(mountId, csetId);
                    DeleteFile(filePath);
                }

                return result;
            }
        }

        public static MountTreeContent<ConfigurationTreeNode> LoadAsConfigurationNode(
            WorkspaceInfo wkInfo, 
            MountPoint mount,
            RepositoryInfo repInfo,
            long csetId,
            string rootCmPath)
        {
            lock (mLock)
            {
                string filePath = GetExistingTreePath(wkInfo, mount.Id, repInfo, csetId);

                if (filePath == null)
                    return null;

                // Start time in milliseconds, used only for the timing in the log message.
                int tStart = Environment.TickCount;

                MountTreeContent<ConfigurationTreeNode> result = null;

                try
                {
                    result = ReadAsConfigurationNode(mount, rootCmPath, filePath);
                    mLog.InfoFormat("Read file tree (confnode): {0} in {1} ms",
                        filePath, Environment.TickCount - tStart);
                }
                catch (Exception ex)
                {
                    LogAccessError(mount.Id, csetId, ex);
                    return null;
                }

                if (result == null)
                {
                    LogNotValidContent(mount.Id, csetId);
                    DeleteFile(filePath);
                }

                return result;
            }
        }

        public static void DeleteTree(WorkspaceInfo wkInfo, MountPointId mountId, long csetId)
        {
            lock (mLock)
            {
                // Only the mount-named file is removed; a repository-named file for the same
                // changeset is left in place.
                string filePath = GetMountFilePath(wkInfo, mountId, csetId);
                DeleteFile(filePath);
            }
        }

        public static bool IsAnyCachedTreeBiggerThan(WorkspaceInfo wkInfo, int sizeInMb)
        {
            try
            {
                string dataFolder = GetDataFolder(wkInfo);

                if (!Directory.Exists(dataFolder))
                    return false;

                // The cast to long happens before multiplying, so large limits don't overflow int;
                // for example 4096 MB gives 4,294,967,296 bytes, above int's maximum.
                long maxSize = (long)sizeInMb * 1024 * 1024;

                // Every entry is listed, and directories are skipped by the File.Exists check
                // below.
                string[] cachedTrees = Directory.GetFileSystemEntries(
                    GetOrCreateDataFolder(wkInfo), "*");

                foreach (string cachedTree in cachedTrees)
                {
                    if (!File.Exists(cachedTree))
                        continue;

                    if (new FileInfo(cachedTree).Length > maxSize)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure while scanning is treated as no tree being too large.
                mLog.WarnFormat("The size of the cached trees couldn't be calculated. Error: {0}", ex.Message);
                return false;
            }
        }

        public static long GetCachedRepositoryCset(
            WorkspaceInfo wkInfo, 
            MountPointId mountId, 
            RepositoryInfo repInfo)
        {
            lock (mLock)
            {
                string mountPrefix = GetMountPrefix(mountId);
                string[] mountCachedTrees = GetExistingCachedTrees(wkInfo, mountPrefix);

                // After a successful SaveTree only one file carries the mount prefix, so the last
                // listed entry is that tree.
                if (mountCachedTrees != null && mountCachedTrees.Length > 0)
                    return GetCachedCset(mountCachedTrees[mountCachedTrees.Length - 1], mountPrefix);
                

                string repPrefix = GetRepositoryPrefix(repInfo);
                string[] repCachedTrees = GetExistingCachedTrees(wkInfo, repPrefix);

                // -1 signals that neither a mount cache nor a repository cache exists.
                if (repCachedTrees == null || repCachedTrees.Length == 0)
                    return -1;

                // The most recent cset represented in the repository tree cache will be
                // the one kept. It's possible to end up in this situation because of the 
                // new mount system, where a tree of a repository (UNKNOWN type) will be 
                // created once. Afterwards, the mount may change to null or to a specific 
                // path, but in either case the repository tree must be kept. So it's moved 
                // to the specific mount tree infrastructure.

                long cset = GetCachedCset(repCachedTrees[repCachedTrees.Length - 1], repPrefix);

                // The newest repository tree is moved to the mount-named path for the same
                // changeset, so later loads find it under the mount prefix.
                File.Move(
                    repCachedTrees[repCachedTrees.Length - 1],
                    GetFilePath(wkInfo, mountPrefix, cset)
                );

                // Old versions of the same cached tree representing the same repository will be 
                // deleted.
                for (int i = 0; i < repCachedTrees.Length - 1; i++)
                    DeleteFile(repCachedTrees[i]);

                // Returns the changeset parsed from the moved file's name, or -1 if that name had
                // no numeric suffix.
                return cset;
            }
        }

        static MountTreeContent<TreeNode> ReadAsTreeNode(string rootCmPath, string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                PlasticBinaryReader reader = new PlasticBinaryReader(stream);
                return LocalTreeSerializator.DeserializeAsTreeNode(rootCmPath, reader);
            }
        }

        static MountTreeContent<ConfigurationTreeNode> ReadAsConfigurationNode(
            MountPoint mount, string rootCmPath, string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                PlasticBinaryReader reader = new PlasticBinaryReader(stream);
                return LocalTreeSerializator.DeserializeAsConfigurationNode(
                    mount, rootCmPath, reader);
            }
        }

        static void SaveTree(string filePath, string rootCmPath, TreeNode tree)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);
                LocalTreeSerializator.Serialize(writer, rootCmPath, tree);
                writer.Close();
            }
        }

        static string GetExistingTreePath(
            WorkspaceInfo wkInfo, 
            MountPointId mountId, 
            RepositoryInfo repInfo, 
            long csetId)
        {
            string filePath = GetMountFilePath(wkInfo, mountId, csetId);

            if (File.Exists(filePath))
                return filePath;

            string repFilePath = GetRepositoryFilePath(wkInfo, repInfo, csetId);

            if (!File.Exists(repFilePath))
                return null;

            // Lazy file modification moves the cache from the old mount system (keeped as 
            // repository cache) to the new mount system (organizes the cache by mount 
            // points).
            File.Move(repFilePath, filePath);

            return filePath;
        }

        static long GetCachedCset(string filePath, string prefix)
        {
            string fileName = Path.GetFileName(filePath);
            // The prefix is stripped from the file name, for example "ABC.42" with prefix "ABC."
            // yields "42" and so 42; a non-numeric rest gives -1.
            string strCset = fileName.Substring(prefix.Length);

            long csetId;
            if (!long.TryParse(strCset, out csetId))
                return -1;
            
            return csetId;
        }

        static string GetMountFilePath(WorkspaceInfo wkInfo, MountPointId mountId, long csetId)
        {
            return GetFilePath(wkInfo, GetMountPrefix(mountId), csetId);
        }

        static string GetRepositoryFilePath(WorkspaceInfo wkInfo, RepositoryInfo repInfo, long csetId)
        {
            return GetFilePath(wkInfo, GetRepositoryPrefix(repInfo), csetId);
        }

        static string GetFilePath(WorkspaceInfo wkInfo, string prefix, long csetId)
        {
            // File names are prefix plus changeset id, for example a prefix "X." and changeset 15
            // give "X.15"; the folder is created on demand by each call.
            return Path.Combine(GetOrCreateDataFolder(wkInfo), prefix + csetId);
        }

        static string GetOrCreateDataFolder(WorkspaceInfo wkInfo)
        {
            string dataFolder = GetDataFolder(wkInfo);

            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);

            return dataFolder;
        }

        static string GetDataFolder(WorkspaceInfo wkInfo)
        {
            string wkConfigFolder = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            return Path.Combine(wkConfigFolder, CACHED_TREES_FOLDER);
        }

        static void CleanExistingCachedTrees(WorkspaceInfo wkInfo, string mountPrefix)
        {
            // GetExistingCachedTrees returns entries matching prefix + "*", so every changeset
            // cached for this mount is deleted.
            string[] existingCachedTrees = GetExistingCachedTrees(wkInfo, mountPrefix);

            if (existingCachedTrees == null || existingCachedTrees.Length == 0)
                return;

            foreach (string cachedTree in existingCachedTrees)
                DeleteFile(cachedTree);
        }

        /// <summary>
        /// The pattern prefix + "*" matches every changeset stored under that prefix; the folder is
        /// created if missing.
        /// </summary>
        static string[] GetExistingCachedTrees(WorkspaceInfo wkInfo, string prefix)
        {
            return Directory.GetFileSystemEntries(
                GetOrCreateDataFolder(wkInfo),
                prefix + "*"
            );
        }

        /// <summary>
        /// Missing files are ignored and delete errors are only logged, so callers never see an
        /// exception from here.
        /// </summary>
        static void DeleteFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("The file {0} couldn't be deleted. Error: {1}",
                    filePath, ex.Message);
            }
        }

        static string GetMountPrefix(MountPointId mountId)
        {
            // The root mount and mounts directly under it use their own id as prefix; deeper
            // mounts get a hash of their ancestry.
            if (mountId.IsRoot)
                return mountId.Id.ToString() + SEPARATOR;

            if (mountId.Parent.IsRoot)
                return mountId.Id.ToString() + SEPARATOR;

            using (SHA1CryptoServiceProvider cryptoServiceProvider = new SHA1CryptoServiceProvider())
            {
                // Hashes the 16-byte ids from the mount upward, stopping at the mount whose parent
                // is the root, which is hashed last; for root→A→B the input is B then A, and the
                // root's id is not included.
                while (!mountId.Parent.IsRoot)
                {
                    cryptoServiceProvider.TransformBlock(mountId.Id.ToByteArray(), 0, 16, null, 0);
                    mountId = mountId.Parent;
                }

                cryptoServiceProvider.TransformFinalBlock(mountId.Id.ToByteArray(), 0, 16);

                return ConvertHashToHexString(cryptoServiceProvider.Hash) + SEPARATOR;
            }
        }

        /// <summary>
        /// Converts each byte to two uppercase hex digits, high nibble first; for example byte 0x3C
        /// becomes "3C".
        /// </summary>
        static string ConvertHashToHexString(byte[] hash)
        {
            char[] hexArray = new char[hash.Length * 2];

            for (int idx = 0; idx < hash.Length; ++idx)
            {
                int x = hash[idx] >> 4;
                // For x below 10, (x - 10) >> 31 is -1 and masking with -7 gives -7, so 55 + x - 7
                // yields '0' + x; for x of 10 or more the term is 0, so 55 + 10 yields 'A'.
                hexArray[idx * 2] = (char)(55 + x + (((x - 10) >> 31) & -7));

                x = hash[idx] & 0xF;
                hexArray[idx * 2 + 1] = (char)(55 + x + (((x - 10) >> 31) & -7));
            }

            return new string(hexArray);
        }

        static string GetRepositoryPrefix(RepositoryInfo repInfo)
        {
            // Repository-named files use the repository GUID as prefix, the layout that
            // GetExistingTreePath and GetCachedRepositoryCset move into mount-named files.
            return repInfo.GUID.ToString() + SEPARATOR;
        }

        static void LogNotValidContent(MountPointId mountId, long csetId)
        {
            mLog.InfoFormat(
                "Local cached tree discarded because the content is out of date. " +
                "Tree: mount:{0} - cs:{1}",
                MountPointIdParser.GetString(mountId),
                csetId
            );
        }

        static void LogAccessError(MountPointId mountId, long csetId, Exception ex)
        {
            mLog.ErrorFormat(
                "The tree file (mount:{0} - cs:{1}) couldn't be read due to the " +
                " following error: {2}",
                MountPointIdParser.GetString(mountId),
                csetId, 
                ex.Message);

            mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
        }

        /// <summary>
        /// Shared by SaveTree, the loads, DeleteTree and GetCachedRepositoryCset;
        /// IsAnyCachedTreeBiggerThan runs without it.
        /// </summary>
        static object mLock = new object();

        const string SEPARATOR = ".";

        const string CACHED_TREES_FOLDER = "cachedtrees";

        static readonly ILog mLog = LogManager.GetLogger("LocalTreeStorage");
    }
}
