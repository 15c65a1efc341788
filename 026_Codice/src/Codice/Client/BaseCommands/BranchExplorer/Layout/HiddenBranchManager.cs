using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// The branches hidden from the branch explorer of a repository, one manager per repository
    /// name for the life of the process.
    /// </summary>
    public class HiddenBranchManager
    {
        public static HiddenBranchManager GetManagerForRepository(string repName)
        {
            lock (mManagers)
            {
                HiddenBranchManager result;
                if (!mManagers.TryGetValue(repName, out result))
                {
                    result = new HiddenBranchManager();
                    mManagers[repName] = result;
                }
                return result;
            }
        }

        public bool IsHidden(Guid branchGuid)
        {
            return mHiddenBranches.Contains(branchGuid);
        }

        readonly HashSet<Guid> mHiddenBranches = new HashSet<Guid>();

        static readonly Dictionary<string, HiddenBranchManager> mManagers =
            new Dictionary<string, HiddenBranchManager>();
    }
}
