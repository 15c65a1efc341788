/*
 * Maps a given cm path string to a resolved path string.
 */
namespace Codice.Client.Common
{
    public interface ICmPathResolver
    {
        string Resolve(string cmpath);
    }
}
