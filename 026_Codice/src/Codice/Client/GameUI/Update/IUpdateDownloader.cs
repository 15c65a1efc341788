/*
 * Takes download requests, each with a repository, revision, target path, protection and an
 * existence flag. It also has a DownloadPending call.
 */
using Codice.CM.Common;

namespace Codice.Client.GameUI.Update
{
    public interface IUpdateDownloader
    {
        void DownloadFile(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string path,
            int itemFsProtection,
            bool bFileExist);

        void DownloadPending();
    }
}
