/*
 * Fetches the file of each update node, told whether it exists already; DownloadPending finishes
 * outstanding downloads.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Update
{
    internal interface IUpdateFileDownloader
    {
        void Download(IItemHandler itemHandler, UpdateNode node, bool bFileExists);
        void DownloadPending();
    }
}
