/*
 * Supplies a file that a diff viewer can display for a symbolic link, and later deletes those
 * files. On Windows the link path itself is returned and nothing is tracked. On other platforms
 * the link target is written to a temp file, and that file's path is recorded under a lock.
 */
using System.Collections.Generic;

using Codice.Utils;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewLocalSynmlinkDataProvider
    {
        internal string GetSymlinkDataFile(string linkPath)
        {
            if (PlatformIdentifier.IsWindows())
                return linkPath;

            string symlinkDataFile = BaseServices.Symlink.WriteTargetToTmpFile(linkPath);

            lock (mSyncLock)
            {
                mTmpFiles.Add(symlinkDataFile);
            }

            return symlinkDataFile;
        }

        internal void Clear()
        {
            List<string> tmpFiles;

            lock (mSyncLock)
            {
                // The list is swapped under the lock and the deletes run outside it. Other threads
                // can keep adding files to the fresh list meanwhile.
                tmpFiles = mTmpFiles;
                mTmpFiles = new List<string>();
            }

            foreach (string tmpFile in tmpFiles)
                BaseServices.DeleteTmpFile(tmpFile);
        }

        List<string> mTmpFiles = new List<string>();
        object mSyncLock = new object();
    }
}
