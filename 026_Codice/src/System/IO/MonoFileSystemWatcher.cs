namespace System.IO
{
    /// <summary>
    /// The watcher used when running under Mono: Mono's own FileSystemWatcher, which picks the
    /// platform's backend (inotify on Linux) itself.
    /// </summary>
    internal class MonoFileSystemWatcher : FileSystemWatcher
    {
        internal MonoFileSystemWatcher(string path)
            : base(path)
        {
        }
    }
}
