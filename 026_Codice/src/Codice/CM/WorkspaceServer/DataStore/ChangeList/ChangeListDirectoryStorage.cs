/*
 * Stores change lists as files in one folder, creating the folder in the constructor if it is
 * absent. Listing returns full file paths. Deleting by name first maps the name to a path through
 * GetChangeListFullFilePath, while DeleteChangeListFile takes a full path as returned by
 * GetChangeLists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Codice.Utils;

namespace Codice.CM.WorkspaceServer.DataStore.ChangeList
{
    internal class ChangeListDirectoryStorage
    {
        public ChangeListDirectoryStorage(string changeListStorageFolder)
        {
            if (!Directory.Exists(changeListStorageFolder))
                Directory.CreateDirectory(changeListStorageFolder);

            mChangeListStorageFolder = changeListStorageFolder;
        }

        public List<string> GetChangeLists()
        {
            // Returns full paths of every file in the folder, not change list names, so callers
            // pass these to DeleteChangeListFile rather than DeleteChangeList.
            return new List<string>(Directory.GetFiles(mChangeListStorageFolder));
        }

        public void DeleteChangeList(string changeListFileName)
        {
            string changeListFullFile = GetChangeListFullFilePath(changeListFileName);
            DeleteChangeListFile(changeListFullFile);
        }

        public void DeleteChangeListFile(string changeListFullFile)
        {
            File.Delete(changeListFullFile);
        }

        internal string GetChangeListFullFilePath(string changeListFileName)
        {
            // The name is escaped and then lowercased with the current culture, so names differing
            // only in letter case, such as "Fix" and "fix", resolve to the same file.
            return Path.Combine(mChangeListStorageFolder,
                EscapeChangeListName(changeListFileName).ToLower(CultureInfo.CurrentCulture));
        }

        string EscapeChangeListName(string changeListFileName)
        {
            return SafeFilename.GetSafeFileName(changeListFileName);
        }

        string mChangeListStorageFolder;
    }
}
