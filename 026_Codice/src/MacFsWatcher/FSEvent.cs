/*
 * Data for one file system event: its id, path and flags, which can only be set inside this
 * assembly.
 */
namespace MacFsWatcher
{
    public struct FSEvent
    {
        public ulong Id { get; internal set; }

        public string Path { get; internal set; }

        public FSEventStreamEventFlags Flags { get; internal set; }
    }
}
