/*
 * Adds to IWatcherFsReader a Start call and a call that waits for pending events.
 */
using static Codice.Client.Common.FsReader;

namespace Codice.Client.Common.FsNodeReaders
{
    public interface ITestingWatcherFsReader : IWatcherFsReader
    {
        void Start();
        void WaitForPendingEvents();
    }
}
