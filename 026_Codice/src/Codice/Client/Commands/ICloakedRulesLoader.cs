/*
 * Exposes cloaked rules as string lists by scope: global for a repository spec, client, workspace,
 * or downloaded for a changeset.
 */
using System.Collections.Generic;

namespace Codice.Client.Commands
{
    public interface ICloakedRulesLoader
    {
        List<string> GetGlobalRules(Codice.CM.Common.RepositorySpec repSpec);
        List<string> GetClientRules();
        List<string> GetWorkspaceRules();

        List<string> DownloadRulesFromServer(Codice.CM.Common.RepositoryInfo repInfo, long csetId);
        bool AreWorkspaceRulesLocallyChanged();
    }
}
