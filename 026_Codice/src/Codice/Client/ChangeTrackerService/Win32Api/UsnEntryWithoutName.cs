using System.Runtime.InteropServices;

namespace Codice.Client.ChangeTrackerService.Win32Api
{
    /// <summary>
    /// The fixed 32-byte part of a journal entry as the change tracker service sends it; the
    /// name follows it as a string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UsnEntryWithoutName
    {
        public ulong FileReferenceNumber;
        public ulong ParentFileReferenceNumber;
        public long Usn;
        public uint Reason;
        public uint FileAttributes;
    }
}
