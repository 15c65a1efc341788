/*
 * Decodes a full journal entries reply. Object initializers assign in textual order, so the state
 * is read from the stream before the entry list.
 */
using System.IO;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class UsnJournalEntryResultReader
    {
        public static JournalEntryResult Read(BinaryReader reader)
        {
            return new JournalEntryResult()
            {
                UsnState = UsnJournalDataReader.Read(reader),
                UsnEntries = UsnJournalEntryReader.Read(reader)
            };
        }
    }
}
