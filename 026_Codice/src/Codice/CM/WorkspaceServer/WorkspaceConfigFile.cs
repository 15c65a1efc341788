/*
 * Works out where a workspace's hidden configuration folder lives and creates it on demand. A
 * static base directory, set through EnableWorkspaceMetadataOutsideWorkspaceFolder, switches every
 * path from "inside the workspace folder" to "under the shared base, one folder per workspace id".
 * All path getters route through GetPathForWorkspace, so both layouts stay consistent. Callers
 * that need the folder to exist use the Init methods; the others only compute the path.
 */
using System.IO;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public static class WorkspaceConfigFile
    {
        /// <summary>
        /// Process-wide switch read by every later path call, so it must be set before any path is
        /// computed; passing null restores the in-workspace layout.
        /// </summary>
        public static void EnableWorkspaceMetadataOutsideWorkspaceFolder(string workspaceMetadataBaseDir)
        {
            mWorkspaceMetadataBasePath = workspaceMetadataBaseDir;
        }

        public static string GetPlasticWkConfigPath(WorkspaceInfo wkInfo)
        {
            // Without client configuration the folder name falls back to this literal instead of
            // the configured name.
            if (!ClientConfig.IsConfigured())
                return GetPathForWorkspace(wkInfo, ".plastic");

            return GetPathForWorkspace(wkInfo, ClientConfig.Get().GetWkConfigDir());
        }

        public static string InitPlasticWkConfigFile(WorkspaceInfo wkInfo, string fileName)
        {
            string wkConfigPath = InitPlasticWkConfigPath(wkInfo);

            return Path.Combine(wkConfigPath, fileName);
        }

        public static string GetPlasticWkConfigFile(WorkspaceInfo wkInfo, string fileName)
        {
            string wkConfigPath = GetPlasticWkConfigPath(wkInfo);

            return Path.Combine(wkConfigPath, fileName);
        }

        public static string InitPlasticWkConfigPath(WorkspaceInfo wkInfo)
        {
            string wkConfigPath = GetPlasticWkConfigPath(wkInfo);

            // Dynamic workspaces get no folder created; the computed path is returned as is.
            if (wkInfo.IsDynamic)
                return wkConfigPath;

            DirectoryInfo dirinfo = Directory.CreateDirectory(wkConfigPath);
            // Attributes are assigned, not added, so the folder ends up hidden and flagged only as
            // a directory.
            dirinfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

            // With metadata kept outside, creating the config folder does not create the workspace
            // folder itself, so it is made here when missing.
            if (mWorkspaceMetadataBasePath != null)
                if (!Directory.Exists(wkInfo.ClientPath))
                    Directory.CreateDirectory(wkInfo.ClientPath);

            return wkConfigPath;
        }

        public static string GetWkConfigFolderInsideWk(string wkPath)
        {
            return Path.Combine(wkPath, ClientConfig.Get().GetWkConfigDir());
        }

        public static bool IsWorkspaceMetadataOutsideWorkspaceFolderEnabled()
        {
            return mWorkspaceMetadataBasePath != null;
        }

        static string GetPathForWorkspace(WorkspaceInfo wkInfo, string wkConfigDir)
        {
            // Example: base "/meta", config dir "cfg", id 7 gives "/meta/cfg-7"; without a base it
            // is "<ClientPath>/cfg". The id suffix keeps workspaces that share one base apart.
            if (mWorkspaceMetadataBasePath != null)
                return Path.Combine(mWorkspaceMetadataBasePath,
                    wkConfigDir + "-" + wkInfo.Id);

            return Path.Combine(wkInfo.ClientPath, wkConfigDir);
        }

        static string mWorkspaceMetadataBasePath = null;
    }
}
