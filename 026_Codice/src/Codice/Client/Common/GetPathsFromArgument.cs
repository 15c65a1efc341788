/*
 * Expands an argument into a flat list of paths. If the argument, resolved against the current
 * directory, is an existing directory, that directory and everything beneath it are appended
 * depth-first. Otherwise the argument itself is appended unchanged. A symlinked directory is
 * either listed without descending into it or followed to its target, depending on the flag.
 */
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;

namespace Codice.Client.Common
{
    public static class GetPathsFromArgument
    {
        public static void ByRecursion(string argument, bool bResolveSymlinks, List<string> pathsFound)
        {
            string dir = string.Empty;
            try
            {
                dir = Path.GetFullPath(Path.Combine(CurrentDirectory.Get(), argument));
            }
            catch (System.Exception)
            {
                mLog.WarnFormat(
                    "Could not determine full path for argument '{0}'. No recursion will be performed.", argument);
            }

            // If GetFullPath threw, dir is still empty, so the argument is kept as given.
            if (dir == string.Empty || !Directory.Exists(dir))
            {
                pathsFound.Add(argument);
                return;
            }

            RecurseIntoDir(dir, bResolveSymlinks, pathsFound);
        }

        static void RecurseIntoDir(string dir, bool bResolveSymlinks, List<string> pathsFound)
        {
            if (Platform.IsSymlink(dir))
            {
                if (!bResolveSymlinks)
                {
                    pathsFound.Add(dir);
                    return;
                }

                // dir is passed by ref, so a resolved target path can replace the link before it
                // is added and listed.
                Platform.TryResolveSymlinkFinalPath(ref dir);
            }

            pathsFound.Add(dir);

            FsReader reader = new FsReader();
            IList<FsNode> nodes = reader.GetNodes(dir);

            // A null listing still leaves the directory itself in the results.
            if (nodes == null)
                return;

            foreach (FsNode node in nodes)
            {
                string path = Path.Combine(dir, node.Name);

                if (node.IsDir)
                    RecurseIntoDir(path, bResolveSymlinks, pathsFound);
                else
                    pathsFound.Add(path);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("GetPathsFromArgument");
    }
}
