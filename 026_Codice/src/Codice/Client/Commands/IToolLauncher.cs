/*
 * Launches a tool with arguments and file extensions, all passed as strings, and returns a
 * boolean.
 */
namespace Codice.Client.Commands
{
    public interface IToolLauncher
    {
        bool Launch(string tool, string args, string fileExtensions);
    }
}
