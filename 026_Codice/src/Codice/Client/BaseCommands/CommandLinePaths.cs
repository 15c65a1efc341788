/*
 * Collects the remaining positional command-line arguments as normalized paths, resolving symlinks
 * when asked. The list can then be reduced so that no kept path is contained in another kept one.
 */
using System.Collections.Generic;

using Codice.Utils;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class CommandLinePaths
    {
        internal static List<string> ReadPaths(
            CommandLineArguments cla,
            bool bProcessSymlinks)
        {
            List<string> result = new List<string>();

            string path = cla.ReadArgument();

            // Reading stops at the first null returned by ReadArgument, and each path is
            // normalized through Platform before it is added.
            while (path != null)
            {
                result.Add(GetPath(path, bProcessSymlinks));

                path = cla.ReadArgument();
            }

            return result;
        }

        internal static List<string> ReadAndFilterPaths(
            CommandLineArguments cla,
            bool bProcessSymlinks)
        {
            List<string> result = new List<string>();

            string path = cla.ReadArgument();

            while (path != null)
            {
                path = GetPath(path, bProcessSymlinks);

                result.Add(path);

                path = cla.ReadArgument();
            }

            // When ArgumentReadCount reports zero, the list is returned without filtering.
            if (cla.ArgumentReadCount() == 0)
                return result;

            FilterPaths(result);
            return result;
        }

        internal static string GetPath(string path, bool bProcessSymlinks)
        {
            return bProcessSymlinks ? 
                Platform.GetSymLinkPath(path) : Platform.GetPath(path);
        }

        internal static void FilterPaths(List<string> paths)
        {
            // A single path needs no filtering. An empty list also passes through, because the
            // outer loop never runs.
            if (paths.Count == 1)
                return;

            paths.Sort(PathHelper.GetPathMatchSorter());

            for (int i = 0; i < paths.Count - 1; i++)
            {
                string current = paths[i];

                // After sorting, this loop walks backwards so that RemoveAt(j) does not shift
                // entries that are still to be checked; each later path contained in the current
                // one is dropped.
                for (int j = paths.Count - 1; j > i; j--)
                {
                    if (PathHelper.IsContainedOn(paths[j], current))
                    {
                        paths.RemoveAt(j);
                    }
                }
            }
        }
    }
}
