/*
 * Exit codes as an enum: 0 success, 1 error.
 */
namespace Codice.Client.BaseCommands
{
    public enum BaseCommandsExitCode
    {
        Success = 0,
        Error = 1
    }
}
