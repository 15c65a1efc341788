/*
 * Detects Visual Studio solutions or projects in a workspace and checks its ignore rules against
 * typical Visual Studio output. Both answers are cached in GuiHelpEvents in the same way as
 * UnityConditions. Detection walks the tree breadth-first, looking for names ending in .sln,
 * .csproj, .vcxproj or .vbproj, and never looks inside Unity project folders.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;

namespace PlasticGui.Help.Conditions
{
    public static class VisualStudioConditions
    {
        /// <summary>
        /// There is no empty-workspace shortcut: whenever the cache is stale, the computed answer
        /// is stored with the timestamp now, even when it is false.
        /// </summary>
        public static bool IsVisualStudioWorkspace(
            string wkPath,
            GuiHelpEvents events,
            DateTime now)
        {
            string key = "workspace-visual-studio";

            if (!WorkspaceConditions.IsOutOfDate(wkPath, key, events, now))
                return events.GetWorkspaceCondition(wkPath, key);

            bool result = CalculateIsVisualStudioWorkspace(wkPath);

            events.AddWorkspaceCondition(wkPath, key, now, result);

            return result;
        }

        public static bool AreAllIgnoredRulesDefined(
            string wkPath,
            GuiHelpEvents events,
            DateTime now)
        {
            string key = "workspace-ignored-visual-studio";

            if (!WorkspaceConditions.IsOutOfDate(wkPath, key, events, now))
                return events.GetWorkspaceCondition(wkPath, key);

            bool result = WorkspaceConditions.AreAllIgnoredRulesDefined(
                wkPath, IgnoredRules);

            events.AddWorkspaceCondition(wkPath, key, now, result);

            return result;
        }

        public static List<string> GetMissingIgnoredRules(string wkPath)
        {
            return WorkspaceConditions.GetNotDefinedIgnoredRules(
                wkPath, IgnoredRules);
        }

        /// <summary>
        /// Each folder's children are checked in order, and the search returns true at the first
        /// Visual Studio name, whether that entry is a file or a directory. Subdirectories are
        /// queued to be checked later. For example, Game.sln inside a Unity folder root/Game is
        /// never seen, while root/Tools/App.csproj returns true.
        /// </summary>
        static bool CalculateIsVisualStudioWorkspace(string wkPath)
        {
            FsReader reader = new FsReader();

            Queue<string> folderPathsToCheck = new Queue<string>();

            folderPathsToCheck.Enqueue(wkPath);

            while (folderPathsToCheck.Count > 0)
            {
                string folderPathToCheck = folderPathsToCheck.Dequeue();

                Dictionary<string, FsNode> children = reader.GetNodesHashed(folderPathToCheck);

                if (children == null || children.Count == 0)
                    continue;

                if (UnityConditions.IsUnityFolder(children))
                    continue; // skip content of a sub unity folder, our root must not be a pure unity folder

                foreach (FsNode child in children.Values)
                {
                    if (IsVisualStudioFile(child.Name))
                    {
                        return true;
                    }

                    if (!child.IsDir)
                        continue;

                    folderPathsToCheck.Enqueue(Path.Combine(folderPathToCheck, child.Name));
                }
            }

            return false;
        }

        /// <summary>
        /// The suffix test is case-sensitive, so "App.CSPROJ" does not count. Null or empty names
        /// are false.
        /// </summary>
        static bool IsVisualStudioFile(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            return name.EndsWith(".sln") ||
                name.EndsWith(".csproj") ||
                name.EndsWith(".vcxproj") ||
                name.EndsWith(".vbproj");
        }

        public static readonly string[] IgnoredRules = new string[] {
            "/ignore.conf",
            "*.rsuser",
            "*.suo",
            "*.user",
            "*.userosscache",
            "*.sln.docstates",
            "Bin",
            "bin",
            "Obj",
            "obj",
            "Log",
            "log",
            ".vs",
            "project.lock.json",
            "project.fragment.lock.json",
            "artifacts",
            "*.nupkg",
            "**/Packages",
            "**/packages",
            "!**/Packages/build",
            "!**/packages/build",
            "*nuget.props",
            "*.nuget.targets",
            ".localhistory"
        };
    }
}
