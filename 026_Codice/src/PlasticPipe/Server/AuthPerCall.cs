/*
 * Holds one process-wide authorization callback that the server consults for each protocol call,
 * plus a switch that turns the check off. While the check is disabled, RunPlasticProto returns
 * false without calling anything. If no callback was ever registered, it throws a CmException.
 * Otherwise it returns whatever the callback decides for the method and call.
 */
using System.Xml.Serialization;

using Codice;
using Codice.LogWrapper;
using Codice.CM.Common;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.Server
{
    public static class AuthPerCall
    {
        public delegate bool PlasticProtoMethodDelegate(PlasticMethods method, PlasticMethodCall methodCall);

        public static void SetAuthPerCallDelegates(PlasticProtoMethodDelegate plasticProto)
        {
            // Registering a callback also re-enables the check, undoing any earlier
            // DisableAuthPerCall.
            mPlasticProtoAuth = plasticProto;
            mAuthPerCallDisabled = false;
        }

        public static void DisableAuthPerCall()
        {
            mAuthPerCallDisabled = true;
        }

        public static void EnableAuthPerCall()
        {
            mAuthPerCallDisabled = false;
        }

        internal static bool RunPlasticProto(PlasticMethods method, PlasticMethodCall methodCall)
        {
            if (mAuthPerCallDisabled)
                return false;

            if (mPlasticProtoAuth == null)
            {
                //not initialized... throw an exception
                throw new CmException("SERVICE_NOT_INITIALIZED");
            }

            return mPlasticProtoAuth(method,methodCall);
        }

        static bool mAuthPerCallDisabled = false;
        static PlasticProtoMethodDelegate mPlasticProtoAuth = null;
    }
}
