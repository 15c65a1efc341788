namespace Codice.Client.Common.FsNodeReaders.Watcher
{
    /// <summary>
    /// A change that a file system watcher saw under a workspace. Clean asks to forget
    /// everything cached under Path.
    /// </summary>
    public class WatcherEvent
    {
        public enum EventType
        {
            Changed,
            Created,
            Deleted,
            Moved,
            Clean
        }

        public EventType Type;
        public string Path;
        public bool bIsDirectory;
    }
}
