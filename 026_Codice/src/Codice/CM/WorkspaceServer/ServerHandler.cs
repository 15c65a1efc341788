/*
 * Builds one repository list across every known server. GetAllRepositories gets the server names
 * and hands each one, with a single shared result list, to GetRepositoryList, which appends to it.
 * A server that fails to answer is logged and skipped, so the other servers are still listed. Each
 * repository is tagged with the server it was read from, and deleted repositories can be left out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Servers;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class ServerHandler : IServerHandler
    {
        /// <summary>
        /// Creates the shared instance on first use; the constructor is public, so other instances
        /// can also exist.
        /// </summary>
        public static ServerHandler Get()
        {
            if (mInstance == null)
                mInstance = new ServerHandler();
            return mInstance;
        }

        public ServerHandler()
        {
        }

        public List<RepositoryInfo> GetAllRepositories(bool bFilterDeleted)
        {
            List<RepositoryInfo> result = new List<RepositoryInfo>();

            var knownServers = KnownServers.GetServersForRepositoryList(
                CmConnection.Get().GetWebRestApiInstance(),
                CmConnection.Get().GetProfileManager());

            foreach (string server in knownServers)
            {
                GetRepositoryList(server, bFilterDeleted, result);
            }

            return result;
        }

        void GetRepositoryList(
            string server,
            bool bFilterDeleted,
            List<RepositoryInfo> result)
        {
            // Stays null when the query throws, so the check below ends the method for a failing
            // server without adding anything.
            IList repositories = null;

            try
            {
                repositories = CmConnection.Get().GetRepositoryHandler(server).GetRepositoryList();
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "The repository list of the '{0}' server cannot be obtained. Reason:{1}",
                    server, ex.Message);
            }

            if (repositories == null)
                return;

            foreach (RepositoryInfo repository in repositories)
            {
                if (bFilterDeleted && RepositoryInfo.IsDeleted(repository))
                    continue;

                // Records the queried server on each entry; nothing removes duplicates, so a
                // repository reported by two servers is added twice, once per server.
                repository.SetExplicitServer(server);
                result.Add(repository);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceHandler");
        static ServerHandler mInstance = null;
    }
}
