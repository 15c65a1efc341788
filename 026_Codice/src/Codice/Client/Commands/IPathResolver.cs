/*
 * Turns a path string into its resolved path string, one method only.
 */
namespace Codice.Client.Commands
{
    public interface IPathResolver
    {
        string GetPath(string path);
    }
}
