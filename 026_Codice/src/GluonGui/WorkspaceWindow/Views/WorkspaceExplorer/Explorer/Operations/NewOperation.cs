/*
 * Creates an empty file or directory at a given path. It then refreshes the explorer tree with the
 * new entry selected, and refreshes the checkin view. GetAvailableName proposes a name that is not
 * yet taken in a parent directory by adding a counter in parentheses.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class NewOperation
    {
        const int MAX_ATTEMPTS = 100;

        public static void NewFile(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTree,
            string filePath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            // A null or empty path does nothing.
            if (string.IsNullOrEmpty(filePath))
                return;

            // Closing the returned stream at once leaves a zero-length file. File.Create also
            // truncates a file that already exists at the path.
            File.Create(filePath).Close();

            List<string> createdPath = new List<string>();
            createdPath.Add(filePath);

            explorerTree.RefreshAndSelect(
                createdPath, guiHelpEvents, guiHelp, helpPanel);

            viewHost.RefreshView(ViewType.CheckinView);
        }

        public static void NewDirectory(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTree,
            string directoryPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            if (string.IsNullOrEmpty(directoryPath))
                return;

            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(directoryPath);

            List<string> createdPath = new List<string>();
            createdPath.Add(directoryPath);

            explorerTree.RefreshAndSelect(
                createdPath, guiHelpEvents, guiHelp, helpPanel);

            viewHost.RefreshView(ViewType.CheckinView);
        }

        /// <summary>
        /// Tries the name, then "name (1)", "name (2)" and so on. With "report" and "report (1)"
        /// taken, it returns "report (2)". Once i passes 100 the loop stops and returns "name
        /// (100)" whether or not that name is free.
        /// </summary>
        public static string GetAvailableName(string parentPath, string name, bool isDirectory)
        {
            string newName = name;
            int i = 1;

            while (IsExistingFSEntry(Path.Combine(parentPath, newName), isDirectory))
            {
                if (i > MAX_ATTEMPTS)
                {
                    break;
                }

                newName = string.Format("{0} ({1})", name, i++);
            }

            return newName;
        }

        /// <summary>
        /// Only the requested kind is checked, so a file with the same name does not block a new
        /// directory of that name.
        /// </summary>
        static bool IsExistingFSEntry(string path, bool isDirectory)
        {
            if (isDirectory)
                return Directory.Exists(path);

            return File.Exists(path);
        }
    }
}
