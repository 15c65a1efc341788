/*
 * Pairs an inotify watch descriptor with the directory path it was added for; both are fixed at
 * construction.
 */
namespace Codice.Client.Common.FsNodeReaders.Inotify
{
    internal class InotifyWatch
    {
        internal readonly string DirectoryPath;
        internal readonly int WatchDescriptor;

        internal InotifyWatch(int wd, string dirPath)
        {
            WatchDescriptor = wd;
            DirectoryPath = dirPath;
        }
    }
}
