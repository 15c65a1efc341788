/*
 * Resolves user identities (SEIDs) and user names according to the security working mode. One of
 * three factories fixes the mode and builds only the helper that mode needs. The interface methods
 * then switch on that mode: some compute the answer locally from platform user info or the
 * security string, and the others ask the server's security handler. Server queries run under
 * temporarily swapped call-context credentials built from the current user, and the previous
 * credentials are restored in a finally block. An instance made by CreateFromServer skips the mode
 * switch for lookups and queries the server with no credentials.
 */
using System;

using Codice.CM.Common;
using Codice.Utils;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;

namespace Codice.Client.Common
{
    public class UserInfoRetriever : UserInfo.IUserInfoRetriever
    {
        /// <summary>
        /// Builds a retriever from a security config string whose meaning depends on the mode: a
        /// user:password string for user/password mode, LDAP settings for LDAP, or the user name
        /// itself for SSO and OIDC. Name and NameID modes need no helper; the platform identity
        /// object is built for every mode.
        /// </summary>
        public static UserInfoRetriever CreateFromConfig(
            string server,
            Codice.CM.Common.SEIDWorkingMode mode,
            string securityConfig,
            CmConnection cmConn)
        {
            UserInfoRetriever retriever = new UserInfoRetriever();

            retriever.mServer = server;
            retriever.mCmConnection = cmConn;

            // A null server falls back to the client's configured default server.
            if (retriever.mServer == null)
                retriever.mServer = ClientConfig.Get().GetDefaultServer();

            retriever.mSEIDInfo = SEIDInfoBuilder.Build();

            retriever.mWorkingMode = mode;

            // Only the helper for the chosen mode is created and the others stay null, so the
            // interface methods depend on the mode not changing after construction.
            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.LDAPWorkingMode)
                retriever.mLDAPServices = new LdapRemoteServices(server, securityConfig, cmConn);
            else
            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.UPWorkingMode)
                retriever.mUPServices = new UserPasswordServices(securityConfig);
            else
            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.ADWorkingMode)
                retriever.mADServices = new ActiveDirectoryServices(retriever.mSEIDInfo);
            else
            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.SSOWorkingMode)
                retriever.mOAuthUserName = securityConfig;
            else
            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.OIDCWorkingMode)
                retriever.mOAuthUserName = securityConfig;

            return retriever;
        }

        /// <summary>
        /// Builds from explicit credentials: user/password mode gets a user/password helper, and
        /// every other mode gets an LDAP helper. This factory stores neither a platform identity
        /// object nor the connection.
        /// </summary>
        public static UserInfoRetriever CreateFromUserPassword(
            string server,
            Codice.CM.Common.SEIDWorkingMode mode,
            string user,
            string password,
            CmConnection cmConn)
        {
            UserInfoRetriever retriever = new UserInfoRetriever();

            retriever.mServer = server;

            if (retriever.mServer == null)
                retriever.mServer = ClientConfig.Get().GetDefaultServer();

            retriever.mWorkingMode = mode;

            if (retriever.mWorkingMode == Codice.CM.Common.SEIDWorkingMode.UPWorkingMode)
                retriever.mUPServices = new UserPasswordServices(user, password);
            else
                retriever.mLDAPServices = new LdapRemoteServices(server, user, password, cmConn);

            return retriever;
        }

        /// <summary>
        /// A retriever flagged this way sends name and SEID lookups straight to the server without
        /// credentials; its working mode is never set.
        /// </summary>
        public static UserInfoRetriever CreateFromServer(string server)
        {
            return new UserInfoRetriever() { mServer = server, mbCreatedFromServer = true };
        }

        Codice.CM.Common.SEIDWorkingMode UserInfo.IUserInfoRetriever.GetWorkingMode()
        {
            return mWorkingMode;
        }

        /// <summary>
        /// Returns the identity of the user running the client, built according to the working
        /// mode.
        /// </summary>
        Codice.CM.Common.SEID UserInfo.IUserInfoRetriever.GetCurrentUser()
        {
            switch (mWorkingMode)
            {
                case SEIDWorkingMode.UPWorkingMode:
                    // Passing true makes the password one-way ciphered before it is placed in the
                    // SEID.
                    return mUPServices.GetCurrentUserSEIDData(true);
                case SEIDWorkingMode.NameWorkingMode:
                    return new Codice.CM.Common.SEID(
                        mSEIDInfo.GetLocalUserName(), false);

                // Example: local user "dev" with id "1001" gives SEID data "dev:1001".
                case SEIDWorkingMode.NameIDWorkingMode:
                    string userName = mSEIDInfo.GetLocalUserName();

                    return new Codice.CM.Common.SEID(
                        string.Format("{0}:{1}", userName, mSEIDInfo.GetLocalUserID()), false);

                case SEIDWorkingMode.ADWorkingMode:
                    // Only Windows can serve this mode; other platforms get a localized error
                    // naming the mode.
                    if (!PlatformIdentifier.IsWindows())
                        throw new CmException("WORKING_MODE_NOT_SUPPORTED", new object[] { mWorkingMode.ToString() });

                    try
                    {
                       // Asks the server first. When the server does not support that method
                       // version, the catch logs the failure and resolves the identity locally
                       // through the directory helper.
                       return mCmConnection.GetSEIDFromServer(mServer,
                            "GetSeidForActiveDirectoryKey00404010101",
                            "GetSeidForActiveDirectoryKey00404010101");
                    }
                    catch (MethodVersionNotSupportedException ex)
                    {
                        mLog.InfoFormat("GetCurrentUser. Failed to negotiate secure Active Directory, rolling back. Exception = {0}", ex.Message);
                        return mADServices.GetCurrentSEID();
                    }

                case SEIDWorkingMode.LDAPWorkingMode:
                    Codice.CM.Common.SEID id = mLDAPServices.GetCurrentSEID(true);
                    // An LDAP answer with no data is treated as an unknown user instead of being
                    // returned.
                    if (id == null || string.IsNullOrEmpty(id.Data))
                        throw new CmException("SECURITY_USER_GROUP_UNKNOWN", new object[] { string.Empty });
                    return id;

                case SEIDWorkingMode.SSOWorkingMode:
                    return new Codice.CM.Common.SEID(mOAuthUserName, false);

                case SEIDWorkingMode.OIDCWorkingMode:
                    // An access token fetched for that user is attached only when a user name is
                    // set; with none, the SEID carries no token.
                    if(string.IsNullOrEmpty(mOAuthUserName))
                        return new Codice.CM.Common.SEID(mOAuthUserName, false);
                    return new Codice.CM.Common.SEID(mOAuthUserName, false, CmConnection.Get().GetAccessToken(mServer, mOAuthUserName));
            }
            // Reached for any mode the switch does not handle, including an unset mode.
            throw new CmException("WORKING_MODE_NOT_INICIALIZED");
        }

        /// <summary>
        /// Maps a user or group name to its SEID. Name, NameID and user/password modes answer
        /// without this class's server helper. The remaining modes ask the server under credentials
        /// made from the current user.
        /// </summary>
        Codice.CM.Common.SEID UserInfo.IUserInfoRetriever.GetSEIDFromName(string name, bool bGroup)
        {
            if (mbCreatedFromServer)
            {
                // Null credentials mean the server is asked without identifying the caller.
                return GetSeidFromName(mServer, null, name, bGroup);
            }

            string strSEID = null;

            switch (mWorkingMode)
            {
                case SEIDWorkingMode.UPWorkingMode:
                    return mUPServices.GetSEIDFromName(name, bGroup);

                case SEIDWorkingMode.NameWorkingMode:
                    // In name mode the SEID data is just the name itself.
                    strSEID = name;
                    break;

                case SEIDWorkingMode.NameIDWorkingMode:
                    if (bGroup)
                    {
                        strSEID = mSEIDInfo.GetGroupIDFromName(name);
                    }
                    else
                    {
                        strSEID = mSEIDInfo.GetUserIDFromName(name);
                    }

                    // A name the platform cannot map to an id yields null instead of a SEID.
                    if (strSEID == null || strSEID == string.Empty)
                        return null;

                    // Example: group "devs" with id "20" becomes "devs:20", the same format
                    // GetCurrentUser produces.
                    strSEID = String.Format("{0}:{1}", name, strSEID);
                    break;

                case SEIDWorkingMode.ADWorkingMode:
                    if (!PlatformIdentifier.IsWindows())
                        throw new CmException("WORKING_MODE_NOT_SUPPORTED", new object[] { mWorkingMode.ToString() });

                    // Building these credentials calls GetCurrentUser, which may itself query the
                    // server.
                    Credentials wincreds = new Credentials(
                        ((UserInfo.IUserInfoRetriever)this).GetCurrentUser(),
                        SEIDWorkingMode.ADWorkingMode);

                    return GetSeidFromName(mServer, wincreds, name, bGroup);

                case SEIDWorkingMode.LDAPWorkingMode:
                    // LDAP credentials come straight from the helper, without the empty-data check
                    // that GetCurrentUser applies.
                    Credentials ldapcreds = new Credentials(
                        mLDAPServices.GetCurrentSEID(false),
                        SEIDWorkingMode.LDAPWorkingMode);

                    return GetSeidFromName(mServer, ldapcreds, name, bGroup);

                case SEIDWorkingMode.SSOWorkingMode:
                    Credentials ssoCreds = new Credentials(
                        ((UserInfo.IUserInfoRetriever)this).GetCurrentUser(),
                        SEIDWorkingMode.SSOWorkingMode);

                    return GetSeidFromName(mServer, ssoCreds, name, bGroup);

                case SEIDWorkingMode.OIDCWorkingMode:
                    return GetSeidFromName(
                        mServer,
                        new Credentials(((UserInfo.IUserInfoRetriever)this).GetCurrentUser(), SEIDWorkingMode.OIDCWorkingMode),
                        name,
                        bGroup);

                default:
                    throw new CmException("WORKING_MODE_NOT_INICIALIZED");
            }

            // Only name and NameID modes reach this point; empty data yields null.
            if (strSEID == null || strSEID == string.Empty) return null;

            return new Codice.CM.Common.SEID(strSEID, bGroup);
        }

        /// <summary>
        /// Inverse of GetSEIDFromName. In modes whose SEID data is the name itself, the data is
        /// returned directly.
        /// </summary>
        string UserInfo.IUserInfoRetriever.GetNameFromSEID(Codice.CM.Common.SEID seid)
        {
            string name = null;

            if (mbCreatedFromServer)
            {
                name = GetNameFromSeid(mServer, null, seid);
            }
            else
            switch (mWorkingMode)
            {
                case SEIDWorkingMode.NameWorkingMode:
                case SEIDWorkingMode.UPWorkingMode:
                case SEIDWorkingMode.SSOWorkingMode:
                    name = seid.Data;
                    break;

                case SEIDWorkingMode.NameIDWorkingMode:
                    try
                    {
                        // NameID data has the form "name:id", so the text before the first colon
                        // is the name; for example "dev:1001" gives "dev", and data with no colon
                        // comes back whole.
                        string[] parts = seid.Data.Split(new Char[] { ':' });
                        name = parts[0];
                    }
                    catch (Exception)
                    {
                        name = seid.Data;
                    }

                    break;

                case SEIDWorkingMode.ADWorkingMode:
                    Credentials wincreds = null;
                    // Credentials are built only when the directory helper exists; otherwise the
                    // server is queried with null credentials.
                    if (mADServices != null)
                        wincreds = new Credentials(
                            ((UserInfo.IUserInfoRetriever)this).GetCurrentUser(),
                            SEIDWorkingMode.ADWorkingMode);

                    name = GetNameFromSeid(mServer, wincreds, seid);
                    break;

                case SEIDWorkingMode.LDAPWorkingMode:
                    Credentials ldapcreds = null;
                    // Same rule for LDAP: without an LDAP helper, the server lookup runs with null
                    // credentials.
                    if (mLDAPServices != null)
                        ldapcreds = new Credentials(
                            mLDAPServices.GetCurrentSEID(false),
                            SEIDWorkingMode.LDAPWorkingMode);

                    name = GetNameFromSeid(mServer, ldapcreds, seid);
                    break;

                case SEIDWorkingMode.OIDCWorkingMode:
                    name = GetNameFromSeid(
                        mServer,
                        new Credentials(((UserInfo.IUserInfoRetriever)this).GetCurrentUser(), SEIDWorkingMode.OIDCWorkingMode),
                        seid);
                    break;

                default:
                    throw new CmException("WORKING_MODE_NOT_INICIALIZED");
            }
            return name;
        }

        bool UserInfo.IUserInfoRetriever.IsUserAdministrator(Codice.CM.Common.SEID seid)
        {
            // Ignores this retriever's own server and mode and asks the configured workspace
            // server's security handler directly.
            string server = ClientConfig.Get().GetWorkspaceServer();

            return CmConnection.Get().GetSecurityHandler(server).IsAdministrator(seid);
        }

        /// <summary>
        /// Platform identity source used by the Name, NameID and AD modes; only CreateFromConfig
        /// sets it.
        /// </summary>
        private Codice.CM.SEIDInfo.ISEIDInfo mSEIDInfo = null;

        /// <summary>
        /// Runs the security-handler lookup under the given credentials. The previous credentials
        /// are captured only if the call context is initialized; otherwise null is restored in
        /// finally, even when the lookup throws.
        /// </summary>
        private static Codice.CM.Common.SEID GetSeidFromName(
            string server,
            Credentials creds,
            string name,
            bool bIsGroup)
        {
            Credentials prevCredentials = null;

            if (CmCallContext.Current.IsInitialized())
                prevCredentials = CmCallContext.Current.GetCredentials();

            try
            {
                CmCallContext.Current.SetCredentials(creds);

                Codice.CM.Interfaces.ISecurityHandler securityHandler =
                     CmConnection.Get().GetSecurityHandler(server);

                return securityHandler.GetSEIDFromName(name, bIsGroup);
            }
            finally
            {
                CmCallContext.Current.SetCredentials(prevCredentials);
            }
        }

        /// <summary>
        /// Same credential swap as GetSeidFromName, used for the reverse lookup from SEID to name.
        /// </summary>
        private static string GetNameFromSeid(
            string server,
            Credentials creds,
            Codice.CM.Common.SEID seid)
        {
            Credentials prevCredentials = null;

            if (CmCallContext.Current.IsInitialized())
                prevCredentials = CmCallContext.Current.GetCredentials();

            try
            {
                CmCallContext.Current.SetCredentials(creds);

                Codice.CM.Interfaces.ISecurityHandler securityHandler =
                     CmConnection.Get().GetSecurityHandler(server);

                return securityHandler.GetNameFromSEID(seid);
            }
            finally
            {
                CmCallContext.Current.SetCredentials(prevCredentials);
            }
        }

        private Codice.CM.Common.SEIDWorkingMode mWorkingMode;
        private UserPasswordServices mUPServices;
        private LdapRemoteServices mLDAPServices;
        private ActiveDirectoryServices mADServices;
        /// <summary>
        /// User name for SSO and OIDC modes, taken as is from the security config string.
        /// </summary>
        private string mOAuthUserName;
        private string mServer;
        private CmConnection mCmConnection;

        /// <summary>
        /// Set only by CreateFromServer; when true, name and SEID lookups bypass the working mode
        /// entirely.
        /// </summary>
        private bool mbCreatedFromServer = false;

        private static Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("UserInfoRetriever");
    }
}
