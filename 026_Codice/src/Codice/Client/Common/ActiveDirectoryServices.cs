/*
 * Builds a SEID for the local user: it wraps the ID from the injected ISEIDInfo and always passes
 * false as the second constructor argument.
 */
using Codice.CM.Common;
using Codice.CM.SEIDInfo;

namespace Codice.Client.Common
{
    internal class ActiveDirectoryServices
    {
        internal ActiveDirectoryServices(ISEIDInfo seidInfo)
        {
            mSeidInfo = seidInfo;
        }

        internal SEID GetCurrentSEID()
        {
            return new SEID(mSeidInfo.GetLocalUserID(), false);
        }

        private ISEIDInfo mSeidInfo;
    }
}
