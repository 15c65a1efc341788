/*
 * Maps a repository spec and revision id to a RevisionInfo; TryGet follows the out-parameter
 * pattern.
 */
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public interface IWorkspaceRevisionInfoCache
    {
        bool TryGet(RepositorySpec repSpec, long revId, out RevisionInfo revInfo);

        RevisionInfo Add(RepositorySpec repSpec, RevisionInfo revInfo);
    }
}
