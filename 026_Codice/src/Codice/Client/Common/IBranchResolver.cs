/*
 * Looks up a branch in a repository, either by its numeric id or by its Guid.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public interface IBranchResolver
    {
        BranchInfo GetBranchInfo(RepositorySpec repSpec, long brId);
        BranchInfo GetBranchInfo(RepositorySpec repSpec, Guid brGuid);
    }
}
