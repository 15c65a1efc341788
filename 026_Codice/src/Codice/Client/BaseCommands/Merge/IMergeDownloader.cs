/*
 * Declares a downloader for merge. Download takes an item handler, a workspace tree node and
 * whether the file exists, while DownloadPending takes no argument. Failed downloads come back as
 * MergeDownloadFileInfo per repository, and a pair of methods switches stopping on exception.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    public interface IMergeDownloader
    {
        void Download(IItemHandler itemHandler, WorkspaceTreeNode wkNode, bool bFileExists);
        void DownloadPending();
        List<MergeDownloadFileInfo> GetFailedDownloadedFileInfo(RepositorySpec repSpec);
        void EnableStopOnException();
        void DisableStopOnException();
    }
}
