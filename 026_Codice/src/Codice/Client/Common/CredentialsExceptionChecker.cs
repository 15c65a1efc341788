/*
 * Classifies a CmException as a credentials failure either by its type or by the exact,
 * case-sensitive INVALID_CREDENTIALS message key.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class CredentialsExceptionChecker
    {
        public static bool IsCredentialsException(CmException ex)
        {
            return (ex is CmInvalidPasswordException) ||
                (ex is CmUserUnknownException) ||
                ex.KeyMessage == "INVALID_CREDENTIALS";
        }
    }
}
