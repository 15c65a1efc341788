/*
 * Persists the recent-workspace order in a GUI config section where each key is a workspace GUID
 * and its integer value is the position. Reading first migrates a legacy file holding one GUID per
 * line, then rebuilds the list in position order using only workspaces present in the available
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public static class RecentWorkspacesStorage
    {
        /// <summary>
        /// Clears the section and writes positions 0, 1, 2 and so on in list order, so the stored
        /// order equals the list order.
        /// </summary>
        public static void WriteWorkspacesToFile(List<WorkspaceInfo> workspaces)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                PlasticGuiConfig.GetConfigFile(), RECENT_WORKSPACES_SECTION);

            section.Clear();

            int count = 0;
            foreach (WorkspaceInfo workspace in workspaces)
            {
                section.SetInt(workspace.Id.ToString(), count++);
            }
        }

        /// <summary>
        /// Keys without a valid integer (read as -1) or whose GUID matches no available workspace
        /// are skipped; the SortedDictionary returns the rest by ascending position. Two keys with
        /// the same position make Add throw ArgumentException.
        /// </summary>
        public static List<WorkspaceInfo> ReadWorkspacesFromFile(List<WorkspaceInfo> availableWorkspaces)
        {
            UpgradeLegacyConfigFile(availableWorkspaces);

            ConfigurationSection section = ConfigurationManager.GetSection(
                PlasticGuiConfig.GetConfigFile(), RECENT_WORKSPACES_SECTION);

            SortedDictionary<int, WorkspaceInfo> workspaces =
                new SortedDictionary<int, WorkspaceInfo>();

            foreach (string key in section.GetKeys())
            {
                int order = section.GetInt(key, -1);
                if (order == -1)
                    continue;

                WorkspaceInfo workspace = FindWorkspace(key, availableWorkspaces);
                if (workspace == null)
                    continue;

                workspaces.Add(order, workspace);
            }

            return workspaces.Values.ToList();
        }

        /// <summary>
        /// Returns null for text that is not a GUID or that matches no available workspace; the
        /// lookup is a linear scan by Id.
        /// </summary>
        static WorkspaceInfo FindWorkspace(string line, List<WorkspaceInfo> availableWorkspaces)
        {
            try
            {
                Guid id = Guid.Empty;
                if (!Guid.TryParse(line, out id))
                    return null;

                foreach (WorkspaceInfo workspace in availableWorkspaces)
                {
                    if (id.Equals(workspace.Id))
                        return workspace;
                }

                return null;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Can't find workspace from line [{0}]: {1}", line, e.Message);
                mLog.DebugFormat(e.StackTrace);
                return null;
            }
        }

        // Upgrade from per-line recentworkspaces.conf to a single config section
        static void UpgradeLegacyConfigFile(List<WorkspaceInfo> availableWorkspaces)
        {
            try
            {
                string storageFile = ConfigFileLocation.GetConfigFilePath(RECENT_WORKSPACES_FILE);
                if (!File.Exists(storageFile))
                    return;

                WriteWorkspacesToFile(
                    ReadLegacyWorkspacesFromFile(storageFile, availableWorkspaces));

                // The legacy file is deleted only after its contents were written into the
                // section; if anything throws before that, the error is logged and the file stays,
                // so the upgrade is tried again on the next read.
                BaseServices.DeleteFile(storageFile);
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Could not upgrade legacy {0} file: {1}", RECENT_WORKSPACES_FILE, e.Message);
                mLog.DebugFormat(e.StackTrace);
            }
        }

        static List<WorkspaceInfo> ReadLegacyWorkspacesFromFile(
            string storageFile, List<WorkspaceInfo> availableWorkspaces)
        {
            List<WorkspaceInfo> result = new List<WorkspaceInfo>();

            // Lines that are not GUIDs of available workspaces are dropped; the rest keep the
            // file's line order.
            using (StreamReader sr = new StreamReader(storageFile))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    WorkspaceInfo wkInfo = FindWorkspace(line, availableWorkspaces);
                    if (wkInfo == null)
                        continue;

                    result.Add(wkInfo);
                }
            }

            return result;
        }

        static readonly ILog mLog = LogManager.GetLogger("RecentWorkspacesStorage");

        const string RECENT_WORKSPACES_SECTION = "RecentWorkspaces";
        const string RECENT_WORKSPACES_FILE = "recentworkspaces.conf"; // for legacy upgrade
    }
}
