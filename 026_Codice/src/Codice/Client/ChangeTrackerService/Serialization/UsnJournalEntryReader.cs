/*
 * Reads the entry list of a journal reply: an Int32 count, then for each entry a fixed 32-byte
 * block viewed as UsnEntryWithoutName, followed by a length-prefixed name string. One pinned
 * buffer is reused for every block.
 */
using System.Collections.Generic;
using System.IO;
using Codice.Client.ChangeTrackerService.Win32Api;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class UsnJournalEntryReader
    {
        public static unsafe List<UsnEntry> Read(BinaryReader reader)
        {
            int entryCount = reader.ReadInt32();
            // The count also sets the list capacity, so a negative count throws here before
            // anything else is read.
            List<UsnEntry> entries = new List<UsnEntry>(entryCount);

            UsnEntryWithoutName entry;

            byte[] buffer = new byte[PartSize];

            fixed (byte* pbEntry = buffer)
            {
                UsnEntryWithoutName* pEntry = (UsnEntryWithoutName*)pbEntry;

                for (var i = 0; i < entryCount; i++)
                {
                    int totalRead = 0;
                    // A stream read may return fewer bytes than asked, so the loop repeats until
                    // all 32 bytes are in. A zero-byte read means the stream ended mid-entry.
                    while (totalRead < PartSize)
                    {
                        int read = reader.Read(buffer, totalRead, PartSize - totalRead);
                        if (read == 0)
                            throw new EndOfStreamException();
                        totalRead += read;
                    }

                    // The struct is copied out of the pinned buffer before the name is read,
                    // because the next iteration overwrites that buffer.
                    entry = *pEntry;

                    entries.Add(
                        new UsnEntry(
                            entry.FileReferenceNumber,
                            entry.ParentFileReferenceNumber,
                            entry.Usn,
                            entry.Reason,
                            entry.FileAttributes,
                            reader.ReadString()));
                }
            }

            return entries;
        }

        const int PartSize = 32;
    }
}
