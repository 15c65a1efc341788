/*
 * Bit flags for macOS FSEvents: options given when an event stream is created, and flags reported
 * with each event.
 */
using System;

namespace MacFsWatcher
{
    [Flags]
    public enum FSEventStreamCreateFlags : UInt32
    {
        None = 0x00000000,
        UseCFTypes = 0x00000001,
        NoDefer = 0x00000002,
        WatchRoot = 0x00000004,
        IgnoreSelf = 0x00000008,
        /// <summary>
        /// Asks for events about single files instead of whole directories. Without it, the Item
        /// flags are not reported.
        /// </summary>
        FileEvents = 0x00000010,
    }

    [Flags]
    public enum FSEventStreamEventFlags : UInt32
    {
        None = 0x00000000,
        /// <summary>
        /// When set, the subdirectories under the event's path must be rescanned, because single
        /// events were merged or dropped.
        /// </summary>
        MustScanSubDirs = 0x00000001,
        UserDropped = 0x00000002,
        KernelDropped = 0x00000004,
        EventIdsWrapped = 0x00000008,
        HistoryDone = 0x00000010,
        RootChanged = 0x00000020,
        Mount = 0x00000040,
        Unmount = 0x00000080,
        ItemCreated = 0x00000100,
        ItemRemoved = 0x00000200,
        ItemInodeMetaMod = 0x00000400,
        ItemRenamed = 0x00000800,
        ItemModified = 0x00001000,
        ItemFinderInfoMod = 0x00002000,
        ItemChangeOwner = 0x00004000,
        ItemXattrMod = 0x00008000,
        ItemIsFile = 0x00010000,
        ItemIsDir = 0x00020000,
        ItemIsSymlink = 0x00040000,
        OwnEvent = 0x00080000,
        ItemIsHardlink = 0x00100000,
        ItemIsLastHardlink = 0x00200000,
    }
}
