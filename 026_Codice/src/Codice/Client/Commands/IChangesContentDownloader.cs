/*
 * Contract with three members: content of a removed change, clearing, and downloading candidates
 * per lvl.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace Codice.Client.Commands
{
    public interface IChangesContentDownloader
    {
        string GetContent(ChangeInfo removed);
        void Clear();
        void DownloadCandidatesForLvl(IList<ChangeInfo> candidates, int lvl);
    }
}
