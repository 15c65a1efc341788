/*
 * Holds one decoded inotify event: the watch descriptor, event mask, rename cookie and optional
 * entry name, with a text form that leaves out the cookie.
 */
namespace Codice.Client.Common.FsNodeReaders.Inotify
{
    internal struct InotifyEvent
    {
        public static readonly InotifyEvent Default = default(InotifyEvent);
        public int WatchDescriptor;
        public uint Cookie;
        public InotifyMask Mask;
        public string Name;

        public override string ToString()
        {
            return string.Format("[Descriptor: {0} Mask: {1} Name: {2}]", WatchDescriptor, Mask, Name);
        }
    }
}
