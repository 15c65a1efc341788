/*
 * Branch lookup by repository spec and numeric id, with permission protection.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public interface IBranchResolverWithPersmissionProtection
    {
        BranchInfo GetBranchInfoWithPermissionProtection(RepositorySpec repSpec, long brId);
    }
}
