/*
 * Maps an update result to an exit code: 1 when it has errors, otherwise 0, null included.
 */
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    static class UpdateResultCode
    {
        internal static int GetErrorCode(IUpdateResult result)
        {
            if (result == null)
                return 0;

            return result.HasErrors() ? 1 : 0;
        }
    }
}
