/*
 * Maps a locking operation to a localized display name by appending "OperationName" to the enum
 * member's name and parsing the result as a localization key, so member X looks up XOperationName.
 */
using Codice.LogWrapper;

namespace Codice.CM.Common
{
    public static class LockingOperationName
    {
        public static string Get(LockingOperationType operation)
        {
            string operationKey = operation.ToString() + "OperationName";
            try
            {
                CommonTypesLocalization.Name keyName = (CommonTypesLocalization.Name)
                    System.Enum.Parse(typeof(CommonTypesLocalization.Name),
                        operationKey);

                return CommonTypesLocalization.GetString(keyName);
            }
            catch
            {
                // Any failure, such as Enum.Parse throwing for a missing key, is logged and the
                // raw enum name is returned.
                mLog.ErrorFormat("Failed to translate key {0}", operationKey);
                return operation.ToString();
            }
        }

        static ILog mLog = LogManager.GetLogger("CommonTypes");
    }
}
