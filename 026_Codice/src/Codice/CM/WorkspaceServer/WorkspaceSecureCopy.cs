/*
 * Swaps newly written workspace and changed tree files into place, and moves corrupt tree files
 * aside. An update moves each current file to a .old backup and then moves the new file into its
 * place. On any failure it restores the backups and throws an UPDATE_WK_CONTENT_ERROR
 * CmClientException. Corrupt files get a .bak suffix, or are deleted when that rename fails.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    internal static class WorkspaceSecureCopy
    {
        internal static void SaveCorruptWorkspaceContent(WorkspaceInfo wkInfo,
            string wkFile, string chgFile)
        {
            BackupCorruptTreeFile(wkFile);
            BackupCorruptTreeFile(chgFile);
        }

        /// <summary>
        /// A missing new workspace tree path fails before any file is touched. A null or empty new
        /// changed-tree path removes the current changed tree file instead of replacing it.
        /// Example: plastic.wktree is moved to plastic.wktree.old, the temporary file becomes
        /// plastic.wktree, and then the .old file is deleted.
        /// </summary>
        internal static FileStamp UpdateTrees(
           WorkspaceInfo wkInfo,
           string newWkTreeContentPath, string newChgTreeContentPath,
           string wkTreeFilePath, string chgTreeFilePath)
        {
            if (string.IsNullOrEmpty(newWkTreeContentPath))
            {
                throw CreateUpdateWorkspaceException(wkInfo,
                    new ArgumentException("New workspace content cannot be null"));
            }

            string oldWkTreeContentPath = wkTreeFilePath + OLD_VERSION_BACKUP_EXTENSION;
            try
            {
                CreateOldVersionBackup(wkTreeFilePath, oldWkTreeContentPath);
            }
            catch (Exception ex)
            {
                throw CreateUpdateWorkspaceException(wkInfo, ex);
            }

            string oldChgTreeContentPath = chgTreeFilePath + OLD_VERSION_BACKUP_EXTENSION;
            try
            {
                CreateOldVersionBackup(chgTreeFilePath, oldChgTreeContentPath);
            }
            catch (Exception ex)
            {
                // If the second backup fails, the first file is moved back, so both files stay as
                // they were.
                TryRestoreVersion(oldWkTreeContentPath, wkTreeFilePath);
                throw CreateUpdateWorkspaceException(wkInfo, ex);
            }

            try
            {
                SetNewVersion(newWkTreeContentPath, wkTreeFilePath);
                SetNewVersion(newChgTreeContentPath, chgTreeFilePath);
            }
            catch (Exception ex)
            {
                // Both targets are restored even if only the second move failed, since the first
                // may already hold new content.
                TryRestoreVersion(oldWkTreeContentPath, wkTreeFilePath);
                TryRestoreVersion(oldChgTreeContentPath, chgTreeFilePath);
                throw CreateUpdateWorkspaceException(wkInfo, ex);
            }

            // Leftover .old files are deleted only after both moves succeed; a delete error is
            // logged, not thrown.
            TryCleanOldVersion(oldWkTreeContentPath);
            TryCleanOldVersion(oldChgTreeContentPath);

            return new FileStamp(wkTreeFilePath);
        }

        /// <summary>
        /// Returns a config file path named by a new GUID for this workspace.
        /// </summary>
        internal static string GetTmpFile(WorkspaceInfo wkInfo)
        {
            string fileName = Guid.NewGuid().ToString();
            return WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, fileName);
        }

        /// <summary>
        /// A tree file that doesn't exist yet is not backed up. An older backup is deleted first,
        /// so the move doesn't collide with an existing file.
        /// </summary>
        static void CreateOldVersionBackup(string treeFile, string backupFile)
        {
            if (!File.Exists(treeFile))
                return;

            DeleteIfExists(backupFile);
            File.Move(treeFile, backupFile);
        }

        static void SetNewVersion(string newTree, string tree)
        {
            if (string.IsNullOrEmpty(newTree))
            {
                DeleteIfExists(tree);
                return;
            }

            File.Move(newTree, tree);
        }

        /// <summary>
        /// Deletes whatever is now at the target before moving the backup back; with no backup, the
        /// target is simply left absent. Only IO errors are caught and logged.
        /// </summary>
        static void TryRestoreVersion(string oldTree, string tree)
        {
            try
            {
                DeleteIfExists(tree);

                if (!File.Exists(oldTree))
                    return;

                File.Move(oldTree, tree);
            }
            catch (IOException e)
            {
                mLog.ErrorFormat("The file '{0}' cannot been restored. Error:{1}",
                    tree, e.Message);
            }
        }

        static void TryCleanOldVersion(string tree)
        {
            try
            {
                DeleteIfExists(tree);
            }
            catch (IOException e)
            {
                mLog.ErrorFormat("The old version file '{0}' cannot been removed. Error:{1}",
                    tree, e.Message);
            }
        }

        /// <summary>
        /// When moving the corrupt file to its .bak name fails, the file is deleted instead; errors
        /// in either step are only logged as warnings.
        /// </summary>
        static void BackupCorruptTreeFile(string treeFile)
        {
            try
            {
                if (!File.Exists(treeFile))
                {
                    mLog.WarnFormat("The backup of the tree file {0} cannot be done since it doesn't exist.",
                        treeFile);
                    return;
                }

                string backupFile = treeFile + CORRUPT_EXTENSION;

                DeleteIfExists(backupFile);

                File.Move(treeFile, backupFile);
                return;
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Error doing the backup of the tree file {0}. Error: {1}",
                    treeFile, ex.Message);
            }

            try
            {
                DeleteIfExists(treeFile);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Error deleting the corrupted tree file {0} that cannot be moved to a backup.Error: {1}",
                   treeFile, ex.Message);
            }
        }

        static void DeleteIfExists(string file)
        {
            if (!File.Exists(file))
                return;

            File.Delete(file);
        }

        static CmClientException CreateUpdateWorkspaceException(WorkspaceInfo wkInfo,
           Exception e)
        {
            return new CmClientException(e, "UPDATE_WK_CONTENT_ERROR",
                wkInfo.ClientPath, e.Message);
        }

        const string CORRUPT_EXTENSION = ".bak";
        const string OLD_VERSION_BACKUP_EXTENSION = ".old";

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }
}
