/*
 * Creates a named subfolder inside the workspace's configuration path, sets its attributes to
 * plain Directory, and returns the folder's full path.
 */
using System.IO;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceConfigDir
    {
        public static string InitPlasticWkConfigDir(
            WorkspaceInfo wkInfo, string dirName)
        {
            string plasticWkConfigPath =
                WorkspaceConfigFile.InitPlasticWkConfigPath(wkInfo);

            string plasticWkConfigDir = Path.Combine(plasticWkConfigPath, dirName);

            DirectoryInfo info = Directory.CreateDirectory(plasticWkConfigDir);
            info.Attributes = FileAttributes.Directory;

            return plasticWkConfigDir;
        }
    }
}
