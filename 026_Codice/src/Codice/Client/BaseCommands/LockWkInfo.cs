using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The workspace a lock was taken from, as the lock listings print it: the lock's workspace
    /// name without surrounding blanks, or an empty text when the lock names no workspace (a lock
    /// taken on behalf of no workspace, as CreateSmartLock does).
    /// </summary>
    internal static class LockWkInfo
    {
        internal static string GetWkCleanName(LockInfo lockInfo)
        {
            if (lockInfo == null || string.IsNullOrEmpty(lockInfo.WkName))
                return string.Empty;

            return lockInfo.WkName.Trim();
        }
    }
}
