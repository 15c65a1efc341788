/*
 * Tests a journal entry's reason bit mask for create, delete and the two halves of a rename, so
 * callers can tell how an entry changed.
 */
namespace Codice.Client.ChangeTrackerService
{
    /// <summary>
    /// See <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa363884(v=vs.85).aspx"/>
    /// </summary>
    internal static class ReasonChecker
    {
        internal static bool IsMovedSrc(uint reason)
        {
            return IsActive(reason, USN_REASON_RENAME_OLD_NAME);
        }

        internal static bool IsMovedDst(uint reason)
        {
            return IsActive(reason, USN_REASON_RENAME_NEW_NAME);
        }

        internal static bool IsAdded(uint reason)
        {
            return IsActive(reason, USN_REASON_FILE_CREATE);
        }

        internal static bool IsDeleted(uint reason)
        {
            return IsActive(reason, USN_REASON_FILE_DELETE);
        }

        /// <summary>
        /// True only when every bit of flag is set in reason, and other bits are ignored. For
        /// example, reason 0x300 holds both 0x100 and 0x200, so IsAdded and IsDeleted both return
        /// true for it.
        /// </summary>
        static bool IsActive(uint reason, uint flag)
        {
            return (reason & flag) == flag;
        }

        const uint USN_REASON_FILE_CREATE = 0x00000100;
        const uint USN_REASON_FILE_DELETE = 0x00000200;
        const uint USN_REASON_RENAME_OLD_NAME = 0x00001000;
        const uint USN_REASON_RENAME_NEW_NAME = 0x00002000;
    }
}
