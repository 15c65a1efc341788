/*
 * A node reader fed by a watcher. It can report that a watch limit was reached, and whether
 * changes happened since a UTC time.
 */
using static Codice.Client.Common.FsReader;

namespace Codice.Client.Common.FsNodeReaders
{
    public interface IWatcherFsReader : IFsNodeReader
    {
        void Close();

        bool IsWatchLimitReached();

        void StartWatching();

        bool HasBeenChangesSince(
            System.DateTime utcDate);
    }
}
