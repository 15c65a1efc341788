/*
 * Detects Unity projects in a workspace and checks whether its ignore rules cover the usual Unity
 * output and tool files. Answers are cached in GuiHelpEvents per workspace path and key, and
 * WorkspaceConditions.IsOutOfDate decides whether a stored answer is reused. A Unity folder is any
 * folder whose children include Assets and ProjectSettings directories. The full check searches
 * the tree breadth-first; the fast check looks only at the workspace root.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;

namespace PlasticGui.Help.Conditions
{
    public static class UnityConditions
    {
        /// <summary>
        /// Returns the cached answer while it is fresh. Otherwise it walks the whole tree and
        /// stores the result with the timestamp now.
        /// </summary>
        public static bool IsUnityWorkspace(
            string wkPath,
            GuiHelpEvents events,
            DateTime now)
        {
            string key = "workspace-unity";

            if (!WorkspaceConditions.IsOutOfDate(wkPath, key, events, now))
                return events.GetWorkspaceCondition(wkPath, key);

            // if empty return false and do not mark for future lookups as the workspace might eventually change
            if (WorkspaceContentChecker.IsEmpty(wkPath))
                return false;

            bool result = CalculateIsUnityWorkspace(wkPath);

            events.AddWorkspaceCondition(wkPath, key, now, result);

            return result;
        }

        /// <summary>
        /// Uses the same workspace-unity key as IsUnityWorkspace and reuses a fresh value stored
        /// there. It never writes to the cache, so its shallow answer cannot replace a full-walk
        /// result. A nested project such as root/Game/Assets gives false here.
        /// </summary>
        public static bool IsUnityWorkspaceUsingFastCheck(
            string wkPath,
            GuiHelpEvents events,
            DateTime now)
        {
            string key = "workspace-unity";

            if (!WorkspaceConditions.IsOutOfDate(wkPath, key, events, now))
                return events.GetWorkspaceCondition(wkPath, key);

            if (WorkspaceContentChecker.IsEmpty(wkPath))
                return false;

            return ContainsUnityFolderAtTopLevel(wkPath);
        }

        /// <summary>
        /// Has its own cache key. Unlike detection, it has no empty-workspace shortcut, and a false
        /// answer is cached just like a true one.
        /// </summary>
        public static bool AreAllIgnoredRulesDefined(
            string wkPath,
            GuiHelpEvents events,
            DateTime now)
        {
            string key = "workspace-ignored-unity";

            if (!WorkspaceConditions.IsOutOfDate(wkPath, key, events, now))
                return events.GetWorkspaceCondition(wkPath, key);

            bool result = WorkspaceConditions.AreAllIgnoredRulesDefined(
                wkPath, IgnoredRules);

            events.AddWorkspaceCondition(wkPath, key, now, result);

            return result;
        }

        /// <summary>
        /// Not cached: the missing rules are recomputed against the workspace filter on every call.
        /// </summary>
        public static List<string> GetMissingIgnoredRules(string wkPath)
        {
            return WorkspaceConditions.GetNotDefinedIgnoredRules(
                wkPath, IgnoredRules);
        }

        /// <summary>
        /// Takes the children of one folder, keyed by name. The folder is not a Unity folder if
        /// either entry is missing, or if either one is a file rather than a directory.
        /// </summary>
        internal static bool IsUnityFolder(Dictionary<string, FsNode> children)
        {
            FsNode assetsFolder;

            if (!children.TryGetValue(ASSETS_FOLDER, out assetsFolder))
                return false;

            FsNode projectSettingsFolder;

            if (!children.TryGetValue(PROJECT_SETTINGS_FOLDER, out projectSettingsFolder))
                return false;

            return assetsFolder.IsDir && projectSettingsFolder.IsDir;
        }

        /// <summary>
        /// Breadth-first search starting at the workspace root. Each folder dequeued is tested
        /// first, and its subdirectories are queued only if it is not a Unity folder. The search
        /// stops at the first Unity folder found, so shallow projects are found before deep ones. A
        /// tree with none is walked completely.
        /// </summary>
        static bool CalculateIsUnityWorkspace(string wkPath)
        {
            FsReader reader = new FsReader();

            Queue<string> folderPathsToCheck = new Queue<string>();
            folderPathsToCheck.Enqueue(wkPath);

            while (folderPathsToCheck.Count > 0)
            {
                string folderPathToCheck = folderPathsToCheck.Dequeue();

                Dictionary<string, FsNode> children = reader.GetNodesHashed(folderPathToCheck);

                // A folder that returns null or has no entries is skipped, and nothing is queued
                // from it.
                if (children == null || children.Count == 0)
                    continue;

                if (IsUnityFolder(children))
                    return true;

                foreach (FsNode child in children.Values)
                {
                    if (!child.IsDir)
                        continue;

                    folderPathsToCheck.Enqueue(Path.Combine(folderPathToCheck, child.Name));
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only the children of the root, with no recursion.
        /// </summary>
        static bool ContainsUnityFolderAtTopLevel(string wkPath)
        {
            FsReader reader = new FsReader();

            Dictionary<string, FsNode> children = reader.GetNodesHashed(wkPath);

            if (children == null || children.Count == 0)
                return false;

            return IsUnityFolder(children);
        }

        /// <summary>
        /// Patterns a Unity workspace is expected to ignore. Folder names come in pairs,
        /// capitalised and lowercase. WorkspaceConditions turns each pattern into a sample path and
        /// tests it against the workspace filter. The two entries starting with ^ must equal the
        /// constants in WorkspaceConditions exactly, because sample paths are chosen by that
        /// comparison.
        /// </summary>
        public static readonly string[] IgnoredRules = new string[] {
            "Library",
            "library",
            "Temp",
            "temp",
            "Obj",
            "obj",
            "Build",
            "build",
            "Builds",
            "builds",
            "UserSettings",
            "usersettings",
            "MemoryCaptures",
            "memorycaptures",
            "Logs",
            "logs",
            "/ignore.conf",
            "*.private",
            "*.private.meta",
            "^*.private.[0-9]+$",
            "^*.private.[0-9]+.meta$",
            "**/Assets/AssetStoreTools",
            "**/assets/assetstoretools",
            "/Assets/Plugins/PlasticSCM*",
            "/assets/plugins/PlasticSCM*",
            ".vs",
            ".gradle",
            "ExportedObj",
            ".consulo",
            "*.csproj",
            "*.unityproj",
            "*.sln",
            "*.suo",
            "*.tmp",
            "*.user",
            "*.userprefs",
            "*.pidb",
            "*.booproj",
            "*.svd",
            "*.pdb",
            "*.mdb",
            "*.opendb",
            "*.VC.db",
            "*.pidb.meta",
            "*.pdb.meta",
            "*.mdb.meta",
            "sysinfo.txt",
            "*.apk",
            "*.privetix",
            ".collabignore",
            "crashlytics-build.properties",
            "**/Assets/AddressableAssetsData/*/*.bin*",
            "**/assets/addressableassetsdata/*/*.bin*",
            "**/Assets/StreamingAssets/aa.meta",
            "**/assets/streamingassets/*/aa/*",
            ".DS_Store*",
            "Thumbs.db",
            "Desktop.ini"
        };

        const string ASSETS_FOLDER = "Assets";
        const string PROJECT_SETTINGS_FOLDER = "ProjectSettings";
    }
}
