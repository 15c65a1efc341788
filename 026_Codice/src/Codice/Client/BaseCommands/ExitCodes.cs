/*
 * Process exit codes: 0 for success, 1 for any error.
 */
namespace Codice.Client.BaseCommands
{
    public enum ExitCodes
    {
        Success = 0,
        Error = 1
    }
}
