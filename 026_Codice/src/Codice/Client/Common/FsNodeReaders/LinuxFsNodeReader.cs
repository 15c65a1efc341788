using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// Reads directories through fts on 64-bit processes and falls back to the managed Unix reader
    /// otherwise, or whenever fts fails.
    /// </summary>
    public class LinuxFsNodeReader : FsReader.IFsNodeReader
    {
        public List<FsNode> GetDirectoryChildren(string directory)
        {
            List<FsNode> children = null;

            // A missing directory yields null, not an empty list.
            if (!Directory.Exists(directory))
                return children;

            if (Is64BitOperatingSystem()
                && LinuxFtsNativeNodeReader.TryGetDirectoryChildren(directory, out children))
            {
                return children;
            }

            return UnixFsNodeReader.GetDirectoryChildren(directory);
        }

        internal static List<string> FindDirectoriesUnderPath(string path)
        {
            List<string> directories = new List<string>();

            // A missing path yields an empty list, unlike GetDirectoryChildren.
            if (!Directory.Exists(path))
                return directories;

            if (Is64BitOperatingSystem()
                && LinuxFtsNativeNodeReader.TryFindAllDirectoriesUnderPath(path, out directories))
            {
                return directories;
            }

            return UnixFsNodeReader.FindAllDirectoriesUnderPath(path);
        }

        static bool Is64BitOperatingSystem()
        {
            // Checks pointer size, so this reflects the process's bitness, not the OS. The native
            // Stat layout is only mapped for 64-bit x86; other 64-bit processors lay it out otherwise.
            return IntPtr.Size == 8
                && RuntimeInformation.ProcessArchitecture == Architecture.X64;
        }
    }
}
