/*
 * Fetches and caches an SEID for a server through a CmConnection. The LDAP parameters are either
 * parsed from a config string or built from a user name and a clear password. GetCurrentSEID then
 * sends their username and cypherPassword to the server and keeps the result until a forced
 * reload.
 */
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.SEIDInfo;

namespace Codice.Client.Common
{
    internal class LdapRemoteServices
    {
        internal LdapRemoteServices(string
                                    server,
                                    string configdata,
                                    CmConnection conn)
        {
            mServer = server;
            mParams = LdapParameters.FromString(configdata);

            mCmConnection = conn;
        }

        internal LdapRemoteServices(string
                                    server,
                                    string user,
                                    string clearPassword,
                                    CmConnection conn)
        {
            mServer = server;
            mParams = LdapParameters.CreateLdapParametersWithClearPassword(user, clearPassword);

            mCmConnection = conn;
        }

        internal SEID GetCurrentSEID(bool bForceReload)
        {
            // The lock lets only one thread check and fill the cache at a time, so a caller that
            // waits finds the SEID already loaded and does not ask the server again.
            lock (mSyncLock)
            {
                if (bForceReload)
                    mCurrentSEID = null;

                if (mCurrentSEID == null)
                {
                    // If this call throws, the cache stays null, because a forced reload has
                    // already cleared it, and the next call asks the server again.
                    mCurrentSEID = mCmConnection.GetSEIDFromServer(
                        mServer, mParams.username, mParams.cypherPassword);
                }

                return mCurrentSEID;
            }
        }

        SEID mCurrentSEID = null;
        object mSyncLock = new object();

        LdapParameters mParams;
        string mServer;
        CmConnection mCmConnection;
    }
}
