/*
 * Carries one journal reply: the updated journal state and the entries read after it.
 */
using System.Collections.Generic;

using Codice.Client.ChangeTrackerService.Win32Api;

namespace Codice.Client.ChangeTrackerService
{
    public class JournalEntryResult 
    {
        public USN_JOURNAL_DATA UsnState;
        public List<UsnEntry> UsnEntries;
    }
}
