/*
 * Resolves branch names with the bare "{0}" format; AddBranch seeds names by id, keeping the first
 * name registered and ignoring duplicates.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Log
{
    internal class LogBranchResolver : BranchNameResolver
    {
        internal LogBranchResolver(RepositoryInfo repInfo)
            : base(repInfo)
        {
            mBrNameFormat = "{0}";
        }

        internal void AddBranch(long brId, string brName)
        {
            if (!mBrCache.ContainsKey(brId))
                mBrCache.Add(brId, brName);
        }
    }
}
