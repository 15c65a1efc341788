/*
 * Tests whether a FileInfoFlags value has the lock info or head revision bits set.
 */
namespace Codice.Client.BaseCommands.Fileinfo
{
    internal class FileInfoFlagsOperator
    {
        internal static bool IsLockInfoEnabled(FileInfoFlags mode)
        {
            return IsEnabled(mode, FileInfoFlags.LockInfo);
        }

        internal static bool IsHeadRevisionInfoEnabled(FileInfoFlags mode)
        {
            return IsEnabled(mode, FileInfoFlags.HeadRevisionInfo);
        }

        static bool IsEnabled(FileInfoFlags total, FileInfoFlags mode)
        {
            // Every bit of mode must be set in total, e.g. total = LockInfo | HeadRevisionInfo
            // passes both checks.
            return (total & mode) == mode;
        }
    }
}
