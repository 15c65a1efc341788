/*
 * Resolves a changeset GUID to its numeric id. The provider lazily creates one shared resolver, a
 * CachedChangesetGuidResolver wrapping ChangesetGuidResolver, using a check before and after
 * taking the lock so that only one is built. Set replaces the shared instance, and setting null
 * makes the next Get build the default again.
 */
using System;

using Codice.CM.Common;

using Codice.Utils;

namespace Codice.Client.Common
{
    public static class ChangesetGuidResolverProvider
    {
        public static IChangesetGuidResolver Get()
        {
            if (mInstance != null)
                return mInstance;

            lock (mSyncLock)
            {
                if (mInstance != null)
                    return mInstance;

                mInstance = new CachedChangesetGuidResolver(
                    new ChangesetGuidResolver());
                return mInstance;
            }
        }

        public static void Set(IChangesetGuidResolver resolver)
        {
            lock (mSyncLock)
            {
                mInstance = resolver;
            }
        }

        static object mSyncLock = new object();
        static IChangesetGuidResolver mInstance = null;
    }

    public class ChangesetGuidResolver : IChangesetGuidResolver
    {
        /// <summary>
        /// Brackets the server query in a non-transaction call; the finally block always ends that
        /// call, even when the lookup throws. When the changeset is not found, a CmException with
        /// the key CHANGESET_DOESNTEXIST and the spec guid@name@server is thrown instead of
        /// returning a value.
        /// </summary>
        public long GetChangesetId(RepositoryInfo repInfo, Guid csetGuid)
        {
            CmCallContext callCtx = CmConnection.Get().BeginNonTransactionCall();

            try
            {
                ChangesetInfo csetInfo = CmConnection.Get().GetItemHandler(repInfo.Server).
                    GetChangesetInfo(repInfo.Id, csetGuid);

                if (csetInfo == null)
                {
                    throw new CmException(
                        "CHANGESET_DOESNTEXIST", GetCsetSpec(repInfo, csetGuid));
                }

                return csetInfo.ChangesetId;
            }
            finally
            {
                CmConnection.Get().EndNonTransactionCall(callCtx);
            }
        }

        string GetCsetSpec(RepositoryInfo repInfo, Guid csetGuid)
        {
            return string.Format("{0}@{1}@{2}",
                csetGuid.ToString(), repInfo.Name, repInfo.Server);
        }
    }
}
