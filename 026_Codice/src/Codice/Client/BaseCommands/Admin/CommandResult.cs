/*
 * Outcome of an admin command: success, or errors were reported.
 */
namespace Codice.Client.BaseCommands.Admin
{
    public enum CommandResult
    {
        Ok = 0,
        Errors = 1
    }
}
