/*
 * Built per workspace from the config directory that ClientConfig names. Check filters out that
 * directory and everything below it. Enable and Disable flip a volatile flag that other threads
 * see.
 */
using System;
using System.IO;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// A change is relevant unless it happens inside the workspace config directory.
    /// While disabled, every change is relevant.
    /// </summary>
    public class IsRelevantNewChange : IIsRelevantNewChange
    {
        public static IIsRelevantNewChange BuildForWorkspace(string wkPath)
        {
            return new IsRelevantNewChange(
                Path.Combine(wkPath, ClientConfig.Get().GetWkConfigDir()));
        }

        IsRelevantNewChange(string wkConfigDir)
        {
            // Trimming turns "/wk/cfg/" into "/wk/cfg", so the equality test and the prefix test
            // below both match.
            mWkConfigDir = wkConfigDir.TrimEnd(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public bool Check(string path)
        {
            if (!mbEnabled || string.IsNullOrEmpty(path))
                return true;

            if (path.Equals(mWkConfigDir, StringComparison.OrdinalIgnoreCase))
                return false;

            // Adding the separator keeps a sibling such as "/wk/cfgx" relevant while "/wk/cfg/a"
            // is not. Case is ignored in both tests.
            return !path.StartsWith(mWkConfigDir + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
        }

        public void Enable()
        {
            mbEnabled = true;
        }

        public void Disable()
        {
            mbEnabled = false;
        }

        volatile bool mbEnabled = true;
        readonly string mWkConfigDir;
    }
}
