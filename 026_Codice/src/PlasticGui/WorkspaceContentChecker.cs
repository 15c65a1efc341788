using System;
using System.IO;

namespace PlasticGui
{
    public static class WorkspaceContentChecker
    {
        // return true for empty folders, non existing folders and folders with only the .plastic or .bplastic configuration folder
        public static bool IsEmpty(string workspacePath)
        {
            if (!Directory.Exists(workspacePath))
                return true;

            string[] result = Directory.GetFileSystemEntries(workspacePath);

            if (result == null || result.Length == 0)
                return true;

            return result.Length == 1 && IsPlasticConfigDir(result[0]);
        }

        static bool IsPlasticConfigDir(string directory)
        {
            return directory.EndsWith(".plastic") ||
                   directory.EndsWith(".bplastic");
        }
    }
}
