/*
 * Decodes one inotify event record at off in a raw buffer: a 16-byte header (descriptor, mask,
 * cookie, name length) followed by a NUL-padded name. It returns the bytes consumed, so callers
 * can step to the next record, or -1 when the record is incomplete.
 */
using System.Runtime.CompilerServices;
using System.Text;
namespace Codice.Client.Common.FsNodeReaders.Inotify
{
    internal static class InotifyEventReader
    {
        internal static unsafe int ReadEvent(byte[] source, int off, int size, out InotifyEvent evt)
        {
            evt = InotifyEvent.Default;
            if (size <= 0 || off > size - 16)
            {
                return -1;
            }
            uint nameLength = 0u;
            fixed (byte* ptr = source)
            {
                int position = off;
                evt.WatchDescriptor = *(int*)(ptr + position);
                position += 4;
                evt.Mask = (InotifyMask)(*(uint*)(ptr + position));
                position += 4;
                evt.Cookie = *(uint*)(ptr + position);
                position += 4;
                nameLength = *(uint*)(ptr + position);
            }
            if (nameLength == 0u)
            {
                evt.Name = null;
                return 16;
            }
            // Requires off + 16 + nameLength <= size; for example, off 0, size 32 and length 16
            // fit exactly.
            if ((long)off > (long)(size - 16) - (long)nameLength)
            {
                return -1;
            }
            int nameSize = (int)nameLength;
            string name = Encoding.UTF8.GetString(source, off + 16, nameSize);
            // Trimming removes the kernel's trailing NUL padding from the name.
            evt.Name = name.Trim(new char[]
            {
                '\0'
            });
            return 16 + nameSize;
        }
    }
}
