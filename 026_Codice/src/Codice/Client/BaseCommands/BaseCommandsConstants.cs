/*
 * Process exit codes: 0 for success, 1 for any error.
 */
namespace Codice.Client.BaseCommands
{
    public static class BaseCommandsConstants
    {
        public const int EXIT_CODE_OK = 0;
        public const int EXIT_CODE_ERROR = 1;
    }
}
