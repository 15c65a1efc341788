/*
 * Rebuilds a journal state from a stream by reading seven 64-bit fields in a fixed order: one
 * unsigned, four signed, then two unsigned. The order must match UsnJournalDataWriter, or every
 * field after the first mismatch is misread.
 */
using System.IO;

using Codice.Client.ChangeTrackerService.Win32Api;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class UsnJournalDataReader
    {
        public static USN_JOURNAL_DATA Read(BinaryReader reader)
        {
            return new USN_JOURNAL_DATA()
            {
                UsnJournalID = reader.ReadUInt64(),
                FirstUsn = reader.ReadInt64(),
                NextUsn = reader.ReadInt64(),
                LowestValidUsn = reader.ReadInt64(),
                MaxUsn = reader.ReadInt64(),
                MaximumSize = reader.ReadUInt64(),
                AllocationDelta = reader.ReadUInt64()
            };
        }
    }
}
