/*
 * Resolves a working branch id by path, with a cache for resolved branches that can be enabled and
 * disabled.
 */
namespace Codice.Client.Commands
{
    public interface IWorkingBranchIdResolver
    {
        long GetWorkingBranchIdWithBranchExpansionByPath(
            string path);

        void EnableResolvedBranchCache();

        void DisableResolverdBranchCache();
    }
}
