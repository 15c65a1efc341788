namespace Codice.Client.Common.FsNodeReaders.Watcher
{
    /// <summary>
    /// A rename: Path is the new path, OldPath the one it had.
    /// </summary>
    public class WatcherMovedEvent : WatcherEvent
    {
        public string OldPath;
    }
}
