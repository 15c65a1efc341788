/*
 * Creates an empty file or directory in the workspace, then refreshes the items view with the new
 * path selected and refreshes the pending changes view. GetAvailableName proposes a free name by
 * adding a numbered suffix in parentheses until it finds a name not already on disk.
 */
using System.Collections.Generic;
using System.IO;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class NewOperation
    {
        const int MAX_ATTEMPTS = 100;

        public static void NewFile(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            string filePath)
        {
            // A null or empty path does nothing, and no view is refreshed.
            if (string.IsNullOrEmpty(filePath))
                return;

            // File.Create overwrites any existing file with an empty one. The returned stream is
            // closed at once so the file is not left open.
            File.Create(filePath).Close();

            List<string> paths = new List<string>();
            paths.Add(filePath);

            itemsView.RefreshAndSelect(paths);
            window.RefreshView(ViewType.PendingChangesView);
        }

        public static void NewDirectory(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
                return;

            // Directory.CreateDirectory does not fail when the directory already exists, and it
            // also creates missing parent directories.
            Directory.CreateDirectory(directoryPath);

            List<string> paths = new List<string>();
            paths.Add(directoryPath);

            itemsView.RefreshAndSelect(paths);
            window.RefreshView(ViewType.PendingChangesView);
        }

        public static string GetAvailableName(
            string parentPath, string name, bool isDirectory)
        {
            string elementName = name;
            int maxAttempts = 1;

            // For example, if "New" and "New (1)" exist, the result is "New (2)". If "New (1)"
            // through "New (100)" all exist, the loop stops and returns "New (100)" even though
            // that name is taken.
            while (IsExistingFSEntry(Path.Combine(parentPath, elementName), isDirectory))
            {
                if (maxAttempts > MAX_ATTEMPTS)
                {
                    break;
                }

                elementName = string.Format("{0} ({1})", name, maxAttempts++);
            }

            return elementName;
        }

        static bool IsExistingFSEntry(string path, bool isDirectory)
        {
            // Only entries of the requested kind count, so a file does not block a directory name
            // and a directory does not block a file name.
            if (isDirectory)
                return Directory.Exists(path);

            return File.Exists(path);
        }
    }
}
