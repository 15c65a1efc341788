/*
 * Builds the credentials for tube working mode from the tube user that the default server reports.
 * The result is cached in a static field, so the server is asked at most once after a success. It
 * also reads tube configuration from a server. Both calls turn a not-supported-method error into a
 * server-version exception and rethrow any other error unchanged.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.Common
{
    public static class TubeCredentials
    {
        /// <summary>
        /// Returns the cached credentials when present; a null tube user from the server throws
        /// CmException, and a user "u1" becomes the unencrypted SEID "tube:u1".
        /// </summary>
        public static Credentials Build()
        {
            if (mTubeCredentials != null)
                return mTubeCredentials;

            IInfoHandler infoHandler =
                CmConnection.Get().GetInfoHandler(ClientConfig.Get().GetDefaultServer());

            string tubeUser;

            try
            {
                tubeUser = infoHandler.GetTubeUser();
            }
            catch (Exception e)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(e))
                {
                    throw TubeConfiguration.BuildNotSupportedServerVersionException();
                }
                throw;
            }

            if (tubeUser == null)
                throw new CmException("TUBE_CONF_UNAVAILABLE");

            tubeUser = "tube:" + tubeUser;
            mTubeCredentials = new Credentials(
                new SEID(tubeUser, false/*isEncrypted*/),
                SEIDWorkingMode.TubeWorkingMode);

            return mTubeCredentials;
        }

        public static bool IsTubeServer(string server)
        {
            return TubeConfiguration.IsTubeServer(server);
        }

        static Credentials mTubeCredentials;
    }

    public static class TubeConfiguration
    {
        public static PlasticTubeConfiguration GetTubeConfiguration()
        {
            return GetTubeConfiguration(ClientConfig.Get().GetDefaultServer());
        }

        public static PlasticTubeConfiguration GetTubeConfiguration(string server)
        {
            IInfoHandler infoHandler =
                CmConnection.Get().GetInfoHandler(server);

            PlasticTubeConfiguration conf;
            try
            {
                conf = infoHandler.GetTubeConfiguration();
            }
            catch (Exception e)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(e))
                {
                    throw BuildNotSupportedServerVersionException();
                }
                throw;
            }

            return conf;
        }

        public static Exception BuildNotSupportedServerVersionException()
        {
            return new Exception("The server version is not compatible with PlasticTube.");
        }

        /// <summary>
        /// StartsWith is case-sensitive here, so "tube:host" counts as a tube server and
        /// "TUBE:host" does not.
        /// </summary>
        internal static bool IsTubeServer(string server)
        {
            return server.StartsWith("tube:");
        }
    }
}
