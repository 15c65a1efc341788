/*
 * Offers one boolean query: whether new changes in the workspace were detected.
 */
namespace Codice.Client.Common.FsNodeReaders
{
    public interface INewChangesInWk
    {
        bool Detected();
    }
}
