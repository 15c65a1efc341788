/*
 * Anything that can report its own full path as a string.
 */
namespace Codice.Client.Commands
{
    public interface IFileSystemObject
    {
        string GetFullPath();
    }
}
