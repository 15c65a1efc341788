namespace Codice.Client.ChangeTrackerService.Win32Api
{
    /// <summary>
    /// One entry of the NTFS change journal: which file changed, under which directory, and why
    /// (the USN_REASON_* flags ReasonChecker reads).
    /// </summary>
    public class UsnEntry
    {
        public readonly ulong FileReferenceNumber;
        public readonly ulong ParentFileReferenceNumber;
        public readonly long Usn;
        public readonly uint Reason;
        public readonly uint FileAttributes;
        public readonly string Name;

        /// <summary>
        /// For a rename, the name the item had before; null otherwise.
        /// </summary>
        public string OldName;

        public bool IsFolder
        {
            get { return (FileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0; }
        }

        public UsnEntry(
            ulong fileReferenceNumber,
            ulong parentFileReferenceNumber,
            long usn,
            uint reason,
            uint fileAttributes,
            string name)
        {
            FileReferenceNumber = fileReferenceNumber;
            ParentFileReferenceNumber = parentFileReferenceNumber;
            Usn = usn;
            Reason = reason;
            FileAttributes = fileAttributes;
            Name = name;
        }

        const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    }
}
