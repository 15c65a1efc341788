/*
 * Adapts a ClientTransport to IInvokeMethod. Each call is wrapped in a fresh per-call invoker,
 * which HandleCredsAliasAndServerCert drives, possibly several times, to handle credentials,
 * aliases and certificates. The normal factory retries on authentication, unreachable host and
 * certificate errors. The unauthenticated factory retries only on an unreachable host and sets no
 * login info, so its calls take the InvokeGetCreds path. Sent and received byte counts come
 * straight from the transport.
 */
using System;
using System.Reflection;

using PlasticPipe;
using PlasticPipe.PlasticProtocol.Client;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;

using Codice.CM.Common;
using Codice.Utils;
using Codice.LogWrapper;
using Codice.Client.Common.Connection.ServerAlias;
using Codice.Client.Common.Connection;

namespace Codice.Client.Common.Connection
{
    internal class PlasticProtocolCmProxy : IInvokeMethod
    {
        internal static PlasticProtocolCmProxy CreateForNormalCall(
            ClientTransport clientTransport,
            PlasticServer serverToAuth,
            GetCredentials.ClientConfLoginInfo loginInfo,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager)
        {
            return new PlasticProtocolCmProxy
            {
                mClientTransport = clientTransport,
                mServerToAuth = serverToAuth,
                mRetryOn = HandleCredsAliasAndServerCert.RetryOn.Authentication |
                           HandleCredsAliasAndServerCert.RetryOn.HostUnreachable |
                           HandleCredsAliasAndServerCert.RetryOn.ServerCertificate,
                mLoginInfo = loginInfo,
                mServerAliases = serverAliases,
                mGetCredentials = getCredentials,
                mAuthTokenCache = authTokenCache,
                mProfileManager = profileManager
            };
        }

        /// <summary>
        /// Leaves login info, the credentials getter and the profile manager null, so Invoke passes
        /// a null profile manager to InvokeGetCreds.
        /// </summary>
        internal static PlasticProtocolCmProxy CreateForUnauthenticatedCall(
            ClientTransport clientTransport,
            PlasticServer serverToAuth,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache)
        {
            return new PlasticProtocolCmProxy {
                mClientTransport = clientTransport,
                mServerToAuth = serverToAuth,
                mRetryOn = HandleCredsAliasAndServerCert.RetryOn.HostUnreachable,
                mServerAliases = serverAliases,
                mAuthTokenCache = authTokenCache
            };
        }

        //IInvokeMethod..............................
        void IInvokeMethod.Invoke(
            PlasticServer plasticServer,
            PlasticMethods method,
            INetworkMessage msg,
            INetworkMessage response)
        {
            // A new invoker per call holds the target server and messages; ReplaceUrl can switch
            // its server while the retries run, without touching the proxy.
            PlasticProtocolMethodInvoker methodInvoker =
                new PlasticProtocolMethodInvoker(
                    plasticServer, method, msg, response, mClientTransport);

            // The branch depends only on whether login info is set, not on which factory built the
            // proxy, so a normal-call proxy built with null login info also takes InvokeGetCreds.
            if (mLoginInfo != null)
                HandleCredsAliasAndServerCert.Invoke(methodInvoker,
                   plasticServer, mServerToAuth, mRetryOn, mLoginInfo, mGetCredentials,
                   mServerAliases, mAuthTokenCache, mProfileManager);
            else
                HandleCredsAliasAndServerCert.InvokeGetCreds(methodInvoker,
                   plasticServer, mServerToAuth, mRetryOn,
                   mServerAliases, mAuthTokenCache, mProfileManager);
        }

        ulong IInvokeMethod.GetSentBytes()
        {
            return mClientTransport.GetSentBytes();
        }

        ulong IInvokeMethod.GetRecvBytes()
        {
            return mClientTransport.GetRecvBytes();
        }

        static readonly ILog mLog = LogManager.GetLogger("CmProxy");

        PlasticServer mServerToAuth;
        ClientTransport mClientTransport;

        HandleCredsAliasAndServerCert.RetryOn mRetryOn;

        ServerAliases mServerAliases;
        GetCredentials.ClientConfLoginInfo mLoginInfo;
        GetCredentials.IGetCredentials mGetCredentials;
        GetCredentials.IAuthTokenCache mAuthTokenCache;
        ProfileManager mProfileManager;

        /// <summary>
        /// Reports failure as false plus the exception instead of throwing, so
        /// HandleCredsAliasAndServerCert can inspect the error and decide whether to retry with new
        /// credentials, an alias or an accepted certificate.
        /// </summary>
        class PlasticProtocolMethodInvoker : HandleCredsAliasAndServerCert.IInvokeMethod
        {
            internal PlasticProtocolMethodInvoker(
                PlasticServer plasticServer,
                PlasticMethods method,
                INetworkMessage msg,
                INetworkMessage response,
                ClientTransport wrapped)
            {
                mPlasticServer = plasticServer;
                mMethod = method;
                mMsg = msg;
                mResponse = response;
                mClientTransport = wrapped;

                // On Windows, outside Mono, the first instance binds the non-public
                // Exception.InternalPreserveStackTrace into a static delegate shared by all
                // instances. On other platforms it stays null and PreserveStackTrace does nothing.
                if (!PlatformIdentifier.IsWindows())
                    return;

                if (mIsRunningUnderMono)
                    return;

                if (mInternalPreserveStackTrace != null)
                    return;

                mInternalPreserveStackTrace = (Action<Exception>)Delegate.CreateDelegate(
                    typeof(Action<Exception>),
                    typeof(Exception).GetMethod("InternalPreserveStackTrace",
                        BindingFlags.Instance | BindingFlags.NonPublic));
            }

            //IInvokeMethodHandlingAuthExceptionAndServerCert..................
            void HandleCredsAliasAndServerCert.IInvokeMethod.ReplaceUrl(PlasticServer alias)
            {
                // Affects later Invoke calls only; InvokeMethodOnNewServer always uses the server
                // it is given.
                mPlasticServer = alias;
            }

            bool HandleCredsAliasAndServerCert.IInvokeMethod.Invoke(
                Credentials creds,
                out Exception ex)
            {
                return DoInvokeMethod(mPlasticServer, creds, out ex);
            }

            bool HandleCredsAliasAndServerCert.IInvokeMethod.InvokeMethodOnNewServer(
                PlasticServer server,
                Credentials creds,
                out Exception ex)
            {
                return DoInvokeMethod(server, creds, out ex);
            }

            /// <summary>
            /// Catches every exception from the transport. Marking its stack trace as preserved
            /// keeps the original frames when the caller later rethrows the exception.
            /// </summary>
            bool DoInvokeMethod(
                PlasticServer server,
                Credentials creds,
                out Exception ex)
            {
                try
                {
                    mClientTransport.InvokeMethod(
                        server,
                        mMethod,
                        creds,
                        mMsg,
                        mResponse);

                    ex = null;
                    return true;
                }
                catch (Exception e)
                {
                    PreserveStackTrace(e);

                    ex = e;

                    PlasticProtocolCmProxy.mLog.DebugFormat("Error invoking {0}. {1}.\n{2}",
                        mMethod.ToString(), e.Message, e.StackTrace);

                    return false;
                }
            }

            static void PreserveStackTrace(Exception e)
            {
                if (mInternalPreserveStackTrace != null)
                    mInternalPreserveStackTrace(e);
            }

            PlasticMethods mMethod;
            INetworkMessage mMsg;
            INetworkMessage mResponse;

            ClientTransport mClientTransport;
            PlasticServer mPlasticServer;

            /// <summary>
            /// Field initializers run before the constructor body, so this is already set when the
            /// constructor checks it.
            /// </summary>
            bool mIsRunningUnderMono = PlatformIdentifier.IsRunningUnderMono();

            static Action<Exception> mInternalPreserveStackTrace = null;
        }
    }
}
