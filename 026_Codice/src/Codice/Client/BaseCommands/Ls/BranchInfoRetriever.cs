using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Ls
{
    /// <summary>
    /// Utility class to retrieve the branch information when printing the output of a ls command.
    /// The ls command retrieves the revision information from the repository (using server SQL queries) but not the branch
    /// information, this is the reason to use this utility class to improve the performance of the execution in two ways:
    /// - Avoid multiple calls over the network: it retrieves all the branch information at once.
    /// - Cache the data: a repository can deal with many branch information. We introduce memory on the client to avoid multiple calls.
    /// </summary>
    class BranchInfoRetriever
    {
        /// <summary>
        /// Returns the cached branch of a revision, querying the server only on a cache miss.
        /// Returns null when either argument is null, when the revision has no branch (BranchId
        /// -1), or when an earlier lookup failed and cached null.
        /// </summary>
        internal BranchInfo GetBranchInfo(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (revInfo == null || repSpec == null)
                return null;
            if (revInfo.BranchId == -1)
                return null;

            BranchInfo brInfo = null;

            Dictionary<long, BranchInfo> revInfoBranchInfos = null;
            // A hit on a cached null entry also returns here, so a failed branch is never
            // re-queried.
            if (mBranchInfos.TryGetValue(repSpec, out revInfoBranchInfos))
                if (revInfoBranchInfos.TryGetValue(revInfo.BranchId, out brInfo))
                    return brInfo;

            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(repSpec.Server);

            try
            {
                brInfo = branchHandler.GetBranchInfo(revInfo.RepId, revInfo.BranchId);
                if (brInfo != null)
                {
                    if (revInfoBranchInfos == null)
                    {
                        revInfoBranchInfos = new Dictionary<long, BranchInfo>();
                        mBranchInfos.Add(repSpec, revInfoBranchInfos);
                    }

                    // The cache key is brInfo.Id, while lookups use revInfo.BranchId; these must
                    // match for the entry to be found again.
                    revInfoBranchInfos.Add(brInfo.Id, brInfo);
                }
            }
            catch (Exception)
            {
                // When the branch of a revision cannot be retrieved, a null entry is cached
                // so the server is not queried again each time this revision is printed.
                if (revInfoBranchInfos == null)
                {
                    revInfoBranchInfos = new Dictionary<long, BranchInfo>();
                    mBranchInfos.Add(repSpec, revInfoBranchInfos);
                }

                // Add throws on a duplicate key, but this branch id cannot already be present: the
                // earlier lookup missed it.
                revInfoBranchInfos.Add(revInfo.BranchId, null);
            }
            return brInfo;
        }

        /// <summary>
        /// Fetches all requested branches of each repository in one server call per repository. It
        /// must run before any GetBranchInfo call that adds the same RepSpec, and each RepSpec may
        /// appear only once, because mBranchInfos.Add throws on a duplicate key.
        /// </summary>
        internal void Load(List<LoadInfo> loadInfoList)
        {
            SpecResolver specResolver = new SpecResolver();

            foreach (LoadInfo info in loadInfoList)
            {
                IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(info.RepSpec.Server);

                RepositoryInfo repInfo = specResolver.GetRepInfo(info.RepSpec, false);

                // Repositories that cannot be resolved are skipped; their branches are then
                // fetched one at a time by GetBranchInfo.
                if (repInfo == null)
                    continue;

                List<BranchInfo> branchInfos = branchHandler.GetBranchInfos(repInfo.Id, info.BranchIds);
                Dictionary<long, BranchInfo> infosForBranchIds = new Dictionary<long, BranchInfo>();
                mBranchInfos.Add(info.RepSpec, infosForBranchIds);

                foreach (BranchInfo brInfo in branchInfos)
                    infosForBranchIds.Add(brInfo.Id, brInfo);
            }
        }

        Dictionary<RepositorySpec, Dictionary<long, BranchInfo>> mBranchInfos =
            new Dictionary<RepositorySpec, Dictionary<long, BranchInfo>>(
                new RepSpecComparer());

        internal class LoadInfo
        {
            internal RepositorySpec RepSpec;
            internal List<long> BranchIds;
        }

        /// <summary>
        /// Collects the distinct branch ids per repository so Load can fetch them in batches. The
        /// inner dictionary is used only as a set.
        /// </summary>
        internal class BranchIds
        {
            internal void Add(
                RepositorySpec repSpec,
                RevisionInfo revInfo)
            {
                if (repSpec == null)
                    return;

                if (revInfo == null)
                    return;

                Dictionary<long, long> branchToId = null;

                if (!mResult.TryGetValue(repSpec, out branchToId))
                {
                    branchToId = new Dictionary<long, long>();
                    mResult.Add(repSpec, branchToId);
                }

                if (branchToId.ContainsKey(revInfo.BranchId))
                    return;

                branchToId.Add(revInfo.BranchId, revInfo.BranchId);
            }

            /// <summary>
            /// Builds one LoadInfo per repository, matching the one-entry-per-RepSpec rule of Load.
            /// </summary>
            internal List<LoadInfo> ToLoadInfo()
            {
                List<LoadInfo> loadInfos = new List<LoadInfo>();
                foreach (RepositorySpec repSpec in mResult.Keys)
                {
                    Dictionary<long, long> branchIds = mResult[repSpec];
                    LoadInfo info = new LoadInfo();
                    info.BranchIds = new List<long>(branchIds.Keys);
                    info.RepSpec = repSpec;
                    loadInfos.Add(info);
                }
                return loadInfos;
            }

            Dictionary<RepositorySpec, Dictionary<long, long>> mResult =
                new Dictionary<RepositorySpec, Dictionary<long, long>>(
                    new RepSpecComparer());
        }

        /// <summary>
        /// Two specs are equal when server and name match. Hashing by name alone stays consistent
        /// with that. Null specs are not handled.
        /// </summary>
        class RepSpecComparer : IEqualityComparer<RepositorySpec>
        {
            bool IEqualityComparer<RepositorySpec>.Equals(
                RepositorySpec x, RepositorySpec y)
            {
                return
                    x.Server == y.Server &&
                    x.Name == y.Name;
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(
                RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
