using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Gives the resolver of the branch a workspace works on: the workspace's CheckoutBranchSolver,
    /// unless an operation has set a custom one for that workspace until it restores the previous.
    /// </summary>
    public static class WorkingBranchResolverProvider
    {
        public static IWorkingBranchIdResolver GetWorkingBranchResolver(WorkspaceInfo wkInfo)
        {
            lock (mCustomResolvers)
            {
                IWorkingBranchIdResolver custom;
                if (mCustomResolvers.TryGetValue(wkInfo.ClientPath, out custom))
                    return custom;
            }

            return CheckoutBranchSolver.Get(wkInfo);
        }

        /// <summary>
        /// Returns the custom resolver set before (null if none), to hand to
        /// RestoreCustomWorkingBranchResolver.
        /// </summary>
        public static IWorkingBranchIdResolver SetCustomWorkingBranchResolver(
            WorkspaceInfo wkInfo, IWorkingBranchIdResolver resolver)
        {
            lock (mCustomResolvers)
            {
                IWorkingBranchIdResolver previous;
                mCustomResolvers.TryGetValue(wkInfo.ClientPath, out previous);
                mCustomResolvers[wkInfo.ClientPath] = resolver;
                return previous;
            }
        }

        public static void RestoreCustomWorkingBranchResolver(
            WorkspaceInfo wkInfo, IWorkingBranchIdResolver previous)
        {
            lock (mCustomResolvers)
            {
                if (previous == null)
                    mCustomResolvers.Remove(wkInfo.ClientPath);
                else
                    mCustomResolvers[wkInfo.ClientPath] = previous;
            }
        }

        static readonly Dictionary<string, IWorkingBranchIdResolver> mCustomResolvers =
            new Dictionary<string, IWorkingBranchIdResolver>();
    }
}
