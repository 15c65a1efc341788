/*
 * Opens the history view for one item, given its repository, id, path and directory flag.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IHistoryViewLauncher
    {
        void ShowHistoryView(
            RepositorySpec repSpec,
            long itemId,
            string path,
            bool isDirectory);
    }
}
