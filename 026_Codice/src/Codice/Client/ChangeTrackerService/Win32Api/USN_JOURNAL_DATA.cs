using System.Runtime.InteropServices;

namespace Codice.Client.ChangeTrackerService.Win32Api
{
    /// <summary>
    /// The state of a volume's change journal, as FSCTL_QUERY_USN_JOURNAL returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct USN_JOURNAL_DATA
    {
        public ulong UsnJournalID;
        public long FirstUsn;
        public long NextUsn;
        public long LowestValidUsn;
        public long MaxUsn;
        public ulong MaximumSize;
        public ulong AllocationDelta;
    }
}
