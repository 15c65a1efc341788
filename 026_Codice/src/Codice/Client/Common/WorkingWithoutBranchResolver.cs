/*
 * Branch resolver for working without branches: every path resolves to one fixed branch id, and
 * both cache switches do nothing.
 */
using Codice.Client.Commands;

namespace Codice.Client.Common
{
    public class WorkingWithoutBranchResolver :
        Codice.Client.Commands.IWorkingBranchIdResolver
    {
        public long GetWorkingBranchIdWithBranchExpansionByPath(string path)
        {
            return NO_BRANCH_WORKING_BRANCH_ID;
        }

        public void EnableResolvedBranchCache()
        {
        }

        public void DisableResolverdBranchCache()
        {
        }

        const long NO_BRANCH_WORKING_BRANCH_ID = 3;
    }
}
