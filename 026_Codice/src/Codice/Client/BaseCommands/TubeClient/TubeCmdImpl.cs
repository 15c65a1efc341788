/*
 * Runs tube operations for the command line: creating and removing tubes, sharing and unsharing
 * repositories with a remote user, listing shares, and connecting, disconnecting, querying or
 * configuring a server's tube link. Each tube-service operation opens a TubeClient session with
 * the credentials and address in a PlasticTubeConfiguration and the client's socket connect
 * timeout, makes its calls, and closes the session in a finally block. Creating, removing, sharing
 * and unsharing first require the current user to be an administrator on the target server.
 * Server-side link operations go through that server's info handler, turn a not-supported-method
 * error into a server-version exception, and rethrow any other error unchanged.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.TubeClient
{
    public static class TubeCmdImpl
    {
        public static void MakeTube(
            string server, 
            PlasticTubeConfiguration tubeConfig, 
            string srcUser)
        {
            // The admin check runs before a session is opened, so a non-administrator fails with
            // CmException without contacting the tube service.
            CheckIsAdministrator(server);

            TubeClient client = new TubeClient();

            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                // A tube is identified by the pair of the local source user and the configured
                // tube user name.
                client.CreateTube(new Tube(srcUser, tubeConfig.UserName));
            }
            finally
            {
                // CloseSession runs even when StartSession or CreateTube threw.
                client.CloseSession();
            }
        }

        public static void RemoveTube(
            string server,
            PlasticTubeConfiguration tubeConfig, 
            string srcUser)
        {
            CheckIsAdministrator(server);

            TubeClient client = new TubeClient();

            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                // Built from the same pair as in MakeTube, so it names the tube created there.
                client.DeleteTube(new Tube(srcUser, tubeConfig.UserName));
            }
            finally
            {
                client.CloseSession();
            }
        }

        public static void ShareRepository(
            RepositorySpec repSpec,
            PlasticTubeConfiguration tubeConfig,
            string remoteUser,
            AccessType accessType)
        {
            CheckIsAdministrator(repSpec.Server);

            TubeClient client = new TubeClient();

            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                // Existence is checked first, so sharing again with a user who already has a tube
                // does not create a second one.
                if (!client.ExistTubeWith(remoteUser))
                    client.CreateTube(new Tube(remoteUser, tubeConfig.UserName));
            }
            finally
            {
                // The session is closed before the sharing itself; the static ShareRepository call
                // below does not take this client.
                client.CloseSession();
            }

            // Resolves the spec into the RepositoryInfo needed to change the repository's sharing.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            TubeClient.ShareRepository(repInfo, remoteUser, accessType);
        }

        public static void UnshareRepository(
            RepositorySpec repSpec,
            string remoteUser)
        {
            // Unsharing opens no tube session: it needs only the admin check and the resolved
            // repository.
            CheckIsAdministrator(repSpec.Server);

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            TubeClient.UnshareRepository(repInfo, remoteUser);
        }

        public static List<TubeUserRepList> ListRemotellySharedReposWithUser(
            PlasticTubeConfiguration tubeConfig)
        {
            // Listing performs no admin check; it only needs the tube credentials.
            TubeClient client = 
                new TubeClient();
            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                // Queries repositories that other tube users share with the configured user,
                // grouped by the sharing user.
                return client.GetRemoteRepositoriesSharedWithUserGroupedByUser(
                    tubeConfig.UserName);
            }
            finally
            {
                client.CloseSession();
            }
        }

        public static List<TubeUserRepList> ListLocallySharedReposGroupedByUser(
            PlasticTubeConfiguration tubeConfig)
        {
            TubeClient client = 
                new TubeClient();
            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                // The result is returned from inside the try, and the finally block still closes
                // the session before the caller receives the list.
                return client.GetLocalSharedRepositoriesGroupedByTubeUser();
            }
            finally
            {
                client.CloseSession();
            }
        }

        public static List<LocalRepUserList> ListLocallySharedReposGroupedByRepo(
            PlasticTubeConfiguration tubeConfig)
        {
            TubeClient client = 
                new TubeClient();
            try
            {
                client.StartSession(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    tubeConfig.Server,
                    tubeConfig.Port,
                    ClientConfig.Get().GetSocketConnectTimeoutMillisec());

                return client.GetLocalSharedRepositoriesGroupedByRepo();
            }
            finally
            {
                client.CloseSession();
            }
        }

        public static void ConnectToPlasticTube(string server)
        {
            // Unlike the operations above, this talks to the given server rather than the tube
            // service directly.
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server);
            try
            {
                infoHandler.ConnectToPlasticTube();
            }
            catch (Exception ex)
            {
                // A server that does not know the method gets a clearer version error instead of
                // the raw call failure.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw TubeConfiguration.BuildNotSupportedServerVersionException();
                }

                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        public static void DisconnectFromPlasticTube(string server)
        {
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server); 
            try
            {
                infoHandler.DisconnectFromPlasticTube();
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw TubeConfiguration.BuildNotSupportedServerVersionException();
                }

                throw;
            }
        }

        public static bool IsConnectedToPlasticTube(string server)
        {
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server);
            try
            {
                return infoHandler.IsConnectedToPlasticTube();
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw TubeConfiguration.BuildNotSupportedServerVersionException();
                }

                throw;
            }
        }

        public static void ConfigureTube(
            string server, string user, 
            string encryptedPassword, string tubeServer)
        {
            // The password arrives already encrypted and is passed through unchanged to the
            // server.
            PlasticTubeConfiguration tubeConfig =
                new PlasticTubeConfiguration(user, encryptedPassword, tubeServer);

            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server);
            try
            {
                infoHandler.SetTubeConfiguration(tubeConfig);
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    throw TubeConfiguration.BuildNotSupportedServerVersionException();
                }

                throw;
            }
        }

        /// <summary>
        /// Throws CmException unless the current user's SEID is an administrator on the given
        /// server; returns normally otherwise.
        /// </summary>
        static void CheckIsAdministrator(string server)
        {
            SEID currentUserSeid = UserInfo.Get().GetCurrentSEID();

            bool isAdmin = CmConnection.Get().GetSecurityHandler(server).
                IsAdministrator(currentUserSeid);

            if (isAdmin)
                return;

            throw new CmException("ONLY_ADMIN_CAN_CONF_PLASTIC_TUBE");
        }
    }
}
