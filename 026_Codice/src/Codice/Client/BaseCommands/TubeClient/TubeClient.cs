/*
 * Client side of the tube service. It opens an authenticated TCP session with the tube server,
 * creates and deletes tubes, lists the tubes the user owns and the tubes shared with them, and
 * matches these against repository ACLs. TubeClient holds the session socket that TubeClientNet
 * uses for each request, so StartSession must succeed before any method that talks to the server.
 * Each request writes one packet, reads a one-byte message type, checks it against the expected
 * response and then reads the response body, so requests on one session must not interleave. Local
 * sharing is found by reading each local repository's ACL for SEIDs that start with "tube:".
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticPipe.Tube;

namespace Codice.Client.BaseCommands.TubeClient
{
    /// <summary>
    /// One tube user with the repositories reached through it; when Connected is false the
    /// repository list is empty.
    /// </summary>
    public class TubeUserRepList
    {
        public TubeUser Tube;
        public bool Connected;
        public List<TubeRepInfo> RepoList = new List<TubeRepInfo>();

        public TubeUserRepList(TubeUser tube)
        {
            Tube = tube;
            Connected = false;
        }

        /// <summary>
        /// Wraps every fetched repository without setting an access type; callers fill in
        /// AccessType afterwards.
        /// </summary>
        public TubeUserRepList(TubeUser tube, RepositoryInfo[] list)
        {
            Tube = tube;
            Connected = true;
            foreach(RepositoryInfo rep in list)
                RepoList.Add(new TubeRepInfo(rep));
        }
    }

    /// <summary>
    /// One local repository together with the tube users it is shared with, each carrying its own
    /// access flags.
    /// </summary>
    public class LocalRepUserList
    {
        public RepositoryInfo RepInfo;
        public List<TubeUserWithAccess> UserList = new List<TubeUserWithAccess>();

        internal LocalRepUserList(RepositoryInfo repo)
        {
            RepInfo = repo;
        }

        internal void AddUser(TubeUser user, AccessType access)
        {
            UserList.Add(new TubeUserWithAccess(user, access));
        }
    }

    public class TubeUserWithAccess
    {
        public TubeUser User;
        public AccessType Access;

        internal TubeUserWithAccess(TubeUser user, AccessType access)
        {
            User = user;
            Access = access;
        }
    }

    /// <summary>
    /// The constructor leaves AccessType unset, so the code that builds an instance assigns it.
    /// </summary>
    public class TubeRepInfo
    {
        public RepositoryInfo RepInfo;
        public AccessType AccessType;

        internal TubeRepInfo(RepositoryInfo repInfo)
        {
            RepInfo = repInfo;
        }
    }

    public class TubeClient
    {
        /// <summary>
        /// Null until StartSession succeeds; the request methods below pass it on without a null
        /// check, and only CloseSession guards against null.
        /// </summary>
        TubeTcpClient mTubeSession;

        /// <summary>
        /// Returns only after the server accepted the credentials; a rejected login or an
        /// unexpected reply throws instead.
        /// </summary>
        public void StartSession(
            string username, string pwd, string server, int port, int connTimeoutMillisec)
        {
            mTubeSession = TubeClientNet.StartTubeSession(username, pwd, server, port, connTimeoutMillisec);
        }

        internal void CreateTube(Tube tube)
        {
            TubeClientNet.CreateTube(mTubeSession, tube);
        }

        internal void DeleteTube(Tube tube)
        {
            TubeClientNet.DeleteTube(mTubeSession, tube);
        }

        /// <summary>
        /// Does nothing when no session was ever started.
        /// </summary>
        public void CloseSession()
        {
            if (mTubeSession == null)
                return;

            TubeClientNet.CloseTubeSession(mTubeSession);
        }

        /// <summary>
        /// Sets the replication permissions for accessType on the repository's own server;
        /// unsharing is the same call with AccessType.None.
        /// </summary>
        internal static void ShareRepository(RepositoryInfo repInfo, string remoteUser, AccessType accessType)
        {
            TubeRepositoryAcl.SetRepositoryReplicationPermisions(repInfo, remoteUser, repInfo.Server, accessType);
        }

        internal static void UnshareRepository(RepositoryInfo repInfo, string tubeUser)
        {
            TubeRepositoryAcl.SetRepositoryReplicationPermisions(repInfo, tubeUser, repInfo.Server, AccessType.None);
        }

        /// <summary>
        /// Reads the local repositories and the user's tubes and collects every repository and
        /// tube-user sharing pair. It then groups the pairs by repository, comparing RepositoryInfo
        /// by reference, which works because both sides come from the same repList array. For
        /// example, with repositories A and B where only A's ACL has "tube:team1" with replicate
        /// read, the result holds one entry for A, listing team1 with Pull, and no entry for B.
        /// </summary>
        internal List<LocalRepUserList> GetLocalSharedRepositoriesGroupedByRepo()
        {
            RepositoryInfo[] repList = GetLocalRepositoryInfos();
            List<TubeUser> tubesSharedByUser = TubeClientNet.GetUserTubes(mTubeSession);

            List<LocalRepSharedInTube> localRepos = GetLocalSharedRepositories(
                repList, tubesSharedByUser);

            List<LocalRepUserList> result = new List<LocalRepUserList>();

            foreach (RepositoryInfo rep in repList)
            {
                LocalRepUserList entry = new LocalRepUserList(rep);
                foreach (LocalRepSharedInTube localRepInTube in localRepos)
                {
                    if (localRepInTube.TubeRepInfo.RepInfo != rep)
                        continue;

                    entry.AddUser(localRepInTube.Tube, localRepInTube.TubeRepInfo.AccessType);
                }

                // Repositories shared with no tube user are left out of the result.
                if (entry.UserList.Count == 0)
                    continue;

                result.Add(entry);
            }

            return result;
        }

        /// <summary>
        /// Same pairs as above, grouped by tube user instead. Matching is by tube name, and the
        /// result follows the order of the user's tube list; tubes that share no repository are
        /// dropped.
        /// </summary>
        internal List<TubeUserRepList> GetLocalSharedRepositoriesGroupedByTubeUser()
        {
            RepositoryInfo[] repList = GetLocalRepositoryInfos();
            List<TubeUser> tubesSharedByUser = TubeClientNet.GetUserTubes(mTubeSession);

            List<LocalRepSharedInTube> localRepos = GetLocalSharedRepositories(
                repList, tubesSharedByUser);

            List<TubeUserRepList> repoList = new List<TubeUserRepList>();

            foreach (TubeUser tube in tubesSharedByUser)
            {
                TubeUserRepList tubeRepoList = new TubeUserRepList(tube);

                foreach (LocalRepSharedInTube localRepInTube in localRepos)
                {
                    if (localRepInTube.Tube.Name != tube.Name)
                        continue;

                    tubeRepoList.RepoList.Add(localRepInTube.TubeRepInfo);
                }

                if (tubeRepoList.RepoList.Count == 0)
                    continue;

                repoList.Add(tubeRepoList);
            }

            return repoList;
        }

        public List<TubeUser> GetTubesSharedWithYou()
        {
            return TubeClientNet.GetTubesSharedWithYou(mTubeSession);
        }

        /// <summary>
        /// Turns userName into its tube form, then reads the ACL through the server named "tube:"
        /// plus the shared tube's name, which queries the remote side's ACL for the repository.
        /// </summary>
        public AccessType GetAccessType(string sharedTubeName, RepositoryInfo repInfo, string userName)
        {
            userName = TubeRepositoryAcl.GetTubeUserName(userName);

            return CalculateAclsFromTube.GetRepAccessTypeForTubeUser(
                "tube:" + sharedTubeName, repInfo, userName);
        }

        /// <summary>
        /// Builds one entry for each tube shared with the user. Tubes that are offline, or whose
        /// repository list cannot be fetched, are kept as disconnected entries with no
        /// repositories; a failed fetch also logs a warning. Each remaining repository then has its
        /// access looked up over the tube, and repositories where the user has None are removed. A
        /// connected tube can therefore end with an empty list.
        /// </summary>
        internal List<TubeUserRepList> GetRemoteRepositoriesSharedWithUserGroupedByUser(string userName)
        {
            List<TubeUser> remoteTubes = TubeClientNet.GetTubesSharedWithYou(mTubeSession);
            List<TubeUserRepList> repoList = new List<TubeUserRepList>();
            BaseCommandsImpl commands = new BaseCommandsImpl();

            foreach (TubeUser remoteTube in remoteTubes)
            {
                if (!remoteTube.Connected)
                {
                    repoList.Add(new TubeUserRepList(remoteTube));
                    continue;
                }

                string tubeName = "tube:" + remoteTube.Name;

                try
                {
                    RepositoryInfo[] remoteRepList = commands.GetRepositoryList(tubeName);
                    repoList.Add(new TubeUserRepList(remoteTube, remoteRepList));
                }
                catch (Exception e)
                {
                    repoList.Add(new TubeUserRepList(remoteTube));
                    mLog.WarnFormat("Unable to get tube repos from {0}. {1}", remoteTube.Name, e.Message);
                    continue;
                }
            }

            foreach (TubeUserRepList remoteTube in repoList)
            {
                // Walks backwards so that RemoveAt, which shifts the later items down, does not
                // skip the next one.
                for (int i = remoteTube.RepoList.Count-1; i >= 0; i--)
                {
                    TubeRepInfo tubeRep = remoteTube.RepoList[i];
                    tubeRep.AccessType = GetAccessType(remoteTube.Tube.Name, tubeRep.RepInfo, userName);

                    if (tubeRep.AccessType == AccessType.None)
                        remoteTube.RepoList.RemoveAt(i);
                }
            }

            return repoList;
        }

        /// <summary>
        /// True when one of the user's own tubes has exactly this name.
        /// </summary>
        internal bool ExistTubeWith(string remoteUser)
        {
            List<TubeUser> tubesSharedByUser = TubeClientNet.GetUserTubes(mTubeSession);

            foreach (TubeUser tube in tubesSharedByUser)
            {
                if (tube.Name == remoteUser)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Yields one item for each ACL entry that names one of the user's tubes, so a repository
        /// shared through three tubes gives three items. Repositories whose ACL cannot be read are
        /// skipped.
        /// </summary>
        private List<LocalRepSharedInTube> GetLocalSharedRepositories(
            RepositoryInfo[] repList, List<TubeUser> tubesSharedByUser)
        {
            List<LocalRepSharedInTube> reposSharedInTubes = new List<LocalRepSharedInTube>();

            foreach (RepositoryInfo rep in repList)
            {
                AclEntry[] repEntries = CalculateAcl.GetRepositoryAclEntries(rep);

                if (repEntries == null)
                    continue;

                foreach (AclEntry repEntry in repEntries)
                {
                    TubeUser tubeUser = FindTubeUser(repEntry.Seid, tubesSharedByUser);

                    if (tubeUser == null)
                        continue;

                    LocalRepSharedInTube repSharedInTube = 
                        new LocalRepSharedInTube();

                    repSharedInTube.Tube = tubeUser;

                    // Each pair gets its own TubeRepInfo, so the access flags of different tube
                    // users on the same repository stay separate.
                    repSharedInTube.TubeRepInfo = new TubeRepInfo(rep);

                    repSharedInTube.TubeRepInfo.AccessType = 
                        PermissionToAccessType.GetRepositoryAccessType(repEntry.Perm);  

                    reposSharedInTubes.Add(repSharedInTube);
                }
            }

            return reposSharedInTubes;
        }

        /// <summary>
        /// Strips the "tube:" prefix and compares the rest exactly with the tube names. For
        /// example, SEID data "tube:team1" becomes "team1". SEIDs without the prefix, and names not
        /// in the list, give null.
        /// </summary>
        private TubeUser FindTubeUser(SEID seid, List<TubeUser> list)
        {
            if (!SeidIsTubeUser(seid))
                return null;

            string tubeName = seid.Data.Substring("tube:".Length);

            foreach (TubeUser tube in list)
            {
                if (tubeName == tube.Name)
                    return tube;
            }

            return null;
        }

        private bool SeidIsTubeUser(SEID seid)
        {
            return seid.Data.StartsWith("tube:");
        }

        /// <summary>
        /// Lists repositories on the workspace server, which TubeCmd may force through --server.
        /// </summary>
        private RepositoryInfo[] GetLocalRepositoryInfos()
        {
            BaseCommandsImpl cmds = new BaseCommandsImpl();

            return cmds.GetRepositoryList(Codice.Client.Common.ClientConfig.Get()
                .GetWorkspaceServer());
        }

        /// <summary>
        /// One sharing pair: a local repository with its access flags, and the tube user it is
        /// shared with.
        /// </summary>
        class LocalRepSharedInTube
        {
            internal TubeRepInfo TubeRepInfo;
            internal TubeUser Tube;
        }

        private static Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger("TubeClientNet");
    }

    /// <summary>
    /// Source and destination users of a tube, sent exactly as given in the create and delete
    /// packets.
    /// </summary>
    class Tube
    {
        public string SrcUser;
        public string DstUser;

        public Tube(string srcUser, string dstUser)
        {
            SrcUser = srcUser;
            DstUser = dstUser;
        }
    }

    static class TubeClientNet
    {
        /// <summary>
        /// Resolves the host through the connection's DNS resolver but also hands the original name
        /// to Connect. It then sends the credentials and waits for the session response. The socket
        /// is returned only after an OK result; otherwise an exception is thrown.
        /// </summary>
        internal static TubeTcpClient StartTubeSession(
            string user, string password, string server, 
            int port, int connTimeoutMillisec)
        {
            TubeTcpClient session = new TubeTcpClient();

            session.Connect(Codice.Client.Common.CmConnection.Get().GetDnsResolve().Resolve(server), port, server, connTimeoutMillisec);

            SendStartTubeSessionPacket(session, user, password);

            ReadStartTubeSessionResponse(session, user);

            return session;
        }

        internal static void CloseTubeSession(TubeTcpClient session)
        {
            session.Close();
        }

        internal static List<TubeUser> GetUserTubes(TubeTcpClient sessionSocket)
        {
            ListUserTubesResponsePacket response = DoGetUserTubes(sessionSocket);

            // A null response gives an empty list instead of null.
            return response != null ? response.Users : new List<TubeUser>();
        }

        internal static List<TubeUser> GetTubesSharedWithYou(TubeTcpClient sessionSocket)
        {
            ListTubesSharedWithUserResponsePacket response = DoGetTubesSharedWithUser(sessionSocket);

            if (response == null)
                return new List<TubeUser>();

            return response.Users;
        }

        /// <summary>
        /// Sends the create request and expects CREATE_TUBE_RESP as the next message. A different
        /// message type throws a plain exception. A non-OK result throws a localized exception that
        /// carries the server's error text.
        /// </summary>
        internal static void CreateTube(TubeTcpClient sessionSocket, Tube tube)
        {
            CreateTubePacket request = CreateTubePacket.Build(tube.SrcUser, tube.DstUser);
            request.Write(sessionSocket.Writer);

            TubeMessagesTypes msgType = (TubeMessagesTypes)sessionSocket.Reader.ReadByte();

            CheckExpectedResponse(msgType, TubeMessagesTypes.CREATE_TUBE_RESP);

            CreateTubeResponsePacket resp = new CreateTubeResponsePacket();
            resp.Read(sessionSocket.Reader);

            if (resp.Result == TubeResultStatus.OK)
            {
                mLog.InfoFormat("Tube {0} -> {1} created OK", tube.SrcUser, tube.DstUser);
                return;
            }

            throw BuildLocalizedException(
                BaseCommandsLocalization.Name.CannotMakeTube,
                resp.ErrorMsg);
        }

        /// <summary>
        /// Same request and response pattern as CreateTube, with DELETE_TUBE_RESP as the expected
        /// reply.
        /// </summary>
        internal static void DeleteTube(TubeTcpClient sessionSocket, Tube tube)
        {
            DeleteTubePacket request = DeleteTubePacket.Build(tube.SrcUser, tube.DstUser);
            request.Write(sessionSocket.Writer);

            TubeMessagesTypes msgType = (TubeMessagesTypes)sessionSocket.Reader.ReadByte();

            CheckExpectedResponse(msgType, TubeMessagesTypes.DELETE_TUBE_RESP);

            DeleteTubeResponsePacket resp = new DeleteTubeResponsePacket();
            resp.Read(sessionSocket.Reader);

            if (resp.Result == TubeResultStatus.OK)
            {
                mLog.InfoFormat("Tube {0} -> {1} deleted OK", tube.SrcUser, tube.DstUser);
                return;
            }

            throw BuildLocalizedException(
                BaseCommandsLocalization.Name.CannotRemoveTube,
                resp.ErrorMsg);
        }

        /// <summary>
        /// The password is sent as the caller gave it; TubeCmd passes the one-way ciphered form.
        /// </summary>
        static void SendStartTubeSessionPacket(TubeTcpClient session, string user, string password)
        {
            StartTubeSessionPacket pckt = StartTubeSessionPacket.Build(user, password);
            pckt.Write(session.Writer);
        }

        static void ReadStartTubeSessionResponse(TubeTcpClient session, string userName)
        {
            TubeMessagesTypes msgType = (TubeMessagesTypes)session.Reader.ReadByte();

            CheckExpectedResponse(msgType, TubeMessagesTypes.OPEN_TUBE_SESSION_RESP);

            StartTubeSessionResponsePacket resp = new StartTubeSessionResponsePacket();
            resp.Read(session.Reader);

            if (resp.Result == TubeResultStatus.OK)
            {
                mLog.InfoFormat("Tube session started ok for user {0}", userName);
                return;
            }

            throw BuildLocalizedException(
                BaseCommandsLocalization.Name.CannotStartTubeSession, 
                resp.ErrorMsg);
        }

        /// <summary>
        /// Both list requests follow the same pattern: write the request, check the one-byte reply
        /// type, then read the body into a new response packet.
        /// </summary>
        static ListUserTubesResponsePacket DoGetUserTubes(TubeTcpClient sessionTube)
        {
            ListUserTubesPacket request = new ListUserTubesPacket();
            request.Write(sessionTube.Writer);

            TubeMessagesTypes msgType = (TubeMessagesTypes)sessionTube.Reader.ReadByte();

            CheckExpectedResponse(msgType, TubeMessagesTypes.USER_TUBES_RESPONSE);

            ListUserTubesResponsePacket response = new ListUserTubesResponsePacket();

            response.Read(sessionTube.Reader);

            return response;
        }

        internal static ListTubesSharedWithUserResponsePacket DoGetTubesSharedWithUser(TubeTcpClient sessionTube)
        {
            ListTubesSharedWithUserPacket request = new ListTubesSharedWithUserPacket();
            request.Write(sessionTube.Writer);

            TubeMessagesTypes msgType = (TubeMessagesTypes)sessionTube.Reader.ReadByte();

            CheckExpectedResponse(msgType, TubeMessagesTypes.SHARED_WITH_USER_TUBES_RESPONSE);

            ListTubesSharedWithUserResponsePacket response = new ListTubesSharedWithUserResponsePacket();

            response.Read(sessionTube.Reader);

            return response;
        }

        /// <summary>
        /// Compares the enum values. On a mismatch it logs both names and throws.
        /// </summary>
        static void CheckExpectedResponse(TubeMessagesTypes actual, TubeMessagesTypes expected)
        {
            if (actual.Equals(expected))
                return;

            string exceptionMessage = string.Format(
                "Unexpected response message from the Plastic Tube: {0} (expected one: {1})",
                actual, expected);

            mLog.Error(exceptionMessage);

            throw new Exception(exceptionMessage);
        }

        /// <summary>
        /// The localized text for key is a format string whose {0} takes the server's error
        /// message. The exception is returned, not thrown, so callers write throw themselves.
        /// </summary>
        static Exception BuildLocalizedException(
                BaseCommandsLocalization.Name key, string tubeErrorMsg)
        {
            string errorMsg = string.Format(
                BaseCommandsLocalization.GetString(key), tubeErrorMsg);

            mLog.Error(errorMsg);

            return new Exception(errorMsg);
        }

        private static Codice.LogWrapper.ILog mLog = 
            Codice.LogWrapper.LogManager.GetLogger("TubeClientNet");
    }
}
