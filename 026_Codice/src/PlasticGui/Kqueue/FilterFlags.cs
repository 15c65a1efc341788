using System;

namespace PlasticGui.Kqueue
{
    /// <summary>
    /// The fflags of a vnode kevent (EVFILT_VNODE): what happened to the watched file.
    /// </summary>
    [Flags]
    internal enum FilterFlags : uint
    {
        NoteDelete = 0x00000001,
        NoteWrite = 0x00000002,
        NoteExtend = 0x00000004,
        NoteAttrib = 0x00000008,
        NoteLink = 0x00000010,
        NoteRename = 0x00000020,
        NoteRevoke = 0x00000040,
    }
}
