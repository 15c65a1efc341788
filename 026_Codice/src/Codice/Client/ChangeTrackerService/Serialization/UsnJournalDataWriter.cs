/*
 * Serializes a journal state as its seven fields, one after another with no count or separator.
 * The sequence is the one UsnJournalDataReader reads back, so changing either side requires
 * changing the other.
 */
using System.IO;

using Codice.Client.ChangeTrackerService.Win32Api;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class UsnJournalDataWriter
    {
        public static void Write(USN_JOURNAL_DATA state, BinaryWriter writer)
        {
            writer.Write(state.UsnJournalID);
            writer.Write(state.FirstUsn);
            writer.Write(state.NextUsn);
            writer.Write(state.LowestValidUsn);
            writer.Write(state.MaxUsn);
            writer.Write(state.MaximumSize);
            writer.Write(state.AllocationDelta);
        }
    }
}
