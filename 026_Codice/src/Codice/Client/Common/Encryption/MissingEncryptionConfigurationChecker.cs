/*
 * Helpers for a client that hit a server requiring encryption. They recognise that error, find
 * which server raised it, and check whether the current user administers that server.
 */
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.Encryption
{
    public static class MissingEncryptionConfigurationChecker
    {
        public static bool IsServerEncryptionNeededException(
            System.Exception ex)
        {
            CmException ccmEx = ex as CmException;

            if (ccmEx == null)
                return false;

            // Matches the key that AesEncryptionServiceProvider uses when a server needs
            // encryption but has no settings.
            return ccmEx.KeyMessage == "SERVER_ENCRYPTION_NEEDED";
        }

        public static bool IsAdminUser(string server)
        {
            // A null or empty server, and any failure while checking, is logged and answered with
            // false rather than thrown.
            if (string.IsNullOrEmpty(server))
            {
                mLog.Error("The server is null, so the admin cannot be checked.");
                return false;
            }

            CM.Common.SEID userId = null;
            try
            {
                userId = UserInfo.Get().GetCurrentSEID();

                return CmConnection.Get().GetSecurityHandler(
                    server).IsAdministrator(userId);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat(
                    "Admin user cannot be checked (user:{0} server:{1}). Error.{2}",
                    userId == null ? string.Empty : userId.Data,
                    server,
                    ex.Message);
                return false;
            }
        }

        public static string GetNeededEncryptionServer(CmException encryptionNeededEx)
        {
            if (encryptionNeededEx == null)
                return null;

            object[] args = encryptionNeededEx.GetExceptionArguments();

            // That exception carries the server name as its only argument; any other argument
            // shape yields null.
            if (args == null || args.Length != 1)
                return null;

            return args[0] as string;
        }

        static readonly ILog mLog = LogManager.GetLogger("Replication");
    }
}
