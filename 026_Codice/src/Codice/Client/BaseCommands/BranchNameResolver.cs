using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Turns branch ids of a repository into branch names, as specs ("br:/main") unless a
    /// subclass sets another format; names already resolved are kept.
    /// </summary>
    public class BranchNameResolver
    {
        public BranchNameResolver(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
        }

        public string GetBranchName(long branchId)
        {
            string name;
            if (!mBrCache.TryGetValue(branchId, out name))
            {
                BranchInfo branch = BranchCache.GetBranch(mRepInfo, branchId);
                name = branch == null ? string.Empty : branch.Name;
                mBrCache[branchId] = name;
            }

            return string.Format(mBrNameFormat, name);
        }

        /// <summary>
        /// As GetBranchName, but a failure gives an empty name instead of an exception.
        /// </summary>
        public string GetProtectedBranchName(long branchId)
        {
            try
            {
                return GetBranchName(branchId);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        protected string mBrNameFormat = "br:{0}";
        protected readonly Dictionary<long, string> mBrCache = new Dictionary<long, string>();
        readonly RepositoryInfo mRepInfo;
    }
}
