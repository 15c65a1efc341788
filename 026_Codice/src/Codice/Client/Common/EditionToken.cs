/*
 * Detects the product edition by checking whether a marker file, cloudedition.token or dvcs.token,
 * exists at the path ConfigFileLocation gives for that name. Any exception while resolving or
 * checking the path is logged and treated as the edition being absent.
 */
using System;
using System.IO;

using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common
{
    public static class EditionToken
    {
        public const string CLOUD_EDITION_FILE_NAME = "cloudedition.token";
        public const string DVCS_EDITION_FILE_NAME = "dvcs.token";

        public static bool IsCloudEdition()
        {
            return IsEdition(CLOUD_EDITION_FILE_NAME);
        }

        public static bool IsDvcsEdition()
        {
            return IsEdition(DVCS_EDITION_FILE_NAME);
        }

        /// <summary>
        /// File.Exists returns false for a missing file instead of throwing. The catch therefore
        /// covers failures such as path resolution, so callers always get a bool.
        /// </summary>
        static bool IsEdition(string tokenFileName)
        {
            try
            {
                string tokenFile = ConfigFileLocation.GetConfigFilePath(tokenFileName);
                return File.Exists(tokenFile);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "An error occurred while checking the token file [{0}]: {1}",
                    tokenFileName, ex.Message);
                // The stack trace is logged only at debug level, while the message goes to the
                // error level.
                mLog.DebugFormat("Stacktrace: {0}", ex.StackTrace);
                return false;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("EditionToken");
    }
}
