using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Common.Locks
{
    /// <summary>
    /// Helper wrapper on top of CMcore's UserInfo to resolve the name of a SEID
    /// and provide a cache with the already resolved instances
    /// </summary>
    public class LockOwnerNameResolver
    {
        /// <summary>
        /// Results are cached by raw SEID data, including the fallback. A failed lookup is
        /// therefore never retried for the life of this instance.
        /// </summary>
        public string GetSeidName(string seidData)
        {
            string result;

            if (!mSeidNameCache.TryGetValue(seidData, out result))
            {
                result = DoGetSeidName(seidData);
                mSeidNameCache[seidData] = result;
            }

            return result;
        }

        string DoGetSeidName(string seidData)
        {
            try
            {
                SEID seid = new SEID(seidData, false);
                return UserInfo.Get().GetNameFromSeidOnDefaultServer(seid);
            }
            catch
            {
                return seidData;
            }
        }

        Dictionary<string, string> mSeidNameCache = new Dictionary<string, string>();
    }
}
