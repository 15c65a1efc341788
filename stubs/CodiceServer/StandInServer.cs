// Stand-in for the version-control server that 026's client talks to. It serves the calls of the client's jobs over
// 026's own wire protocol (its server socket, client connections and request stubs) on a port of this machine's
// loopback address (the given one, else a free one), from one in-memory store (see Store and Repository) with a
// handler class for each of the server's handlers, for one user: every call but the working-mode question and the
// security-id question (which carries the user and password itself, see SecurityHandler) must carry that user's
// user/password credentials.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Utils.Buffers;

using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server;
using PlasticPipe.PlasticProtocol.Server.Stubs;
using PlasticPipe.Server;

namespace CodiceServer
{
    public class StandInServer : IDisposable
    {
        public StandInServer(string user, string password, int port = 0)
        {
            mSecurityHandler = new SecurityHandler(user, password, mStore);
            mPort = port;
        }

        public IPEndPoint EndPoint { get; private set; }

        public void Start()
        {
            EndPoint = new IPEndPoint(IPAddress.Loopback, mPort == 0 ? GetFreePort() : mPort);

            StubList stubList = new StubList();
            stubList.RegisterHandler("RepositoryHandler", new RepositoryHandler(mStore));
            stubList.RegisterHandler("BranchHandler", new BranchHandler(mStore));
            stubList.RegisterHandler("ItemHandler", new ItemHandler(mStore));
            stubList.RegisterHandler("MarkerHandler", new MarkerHandler(mStore));
            stubList.RegisterHandler("TriggerHandler", new TriggerHandler(mStore));
            stubList.RegisterHandler("LockHandler", new LockHandler(mStore));
            stubList.RegisterHandler("ReviewHandler", new ReviewHandler(mStore));
            stubList.RegisterHandler("AttributeHandler", new AttributeHandler(mStore));
            stubList.RegisterHandler("SecurityHandler", mSecurityHandler);
            stubList.RegisterHandler("InfoHandler", new InfoHandler(mStore));

            AuthPerCall.SetAuthPerCallDelegates(CheckCaller);
            SerializedTreeChangedNode.SetNodeCreator(new ChangedNodeCreator());

            mServer = new ServerBasedOnTcpSocket(
                stubList, FlexibleBufferPool.Shared, null, null, EndPoint,
                new SocketSettings(), true, false, AcceptLoopParams.None);
            mServer.Start();

            // The server listens from its own thread: wait until the port is open.
            for (int i = 0; i < 100 && !IsListening(EndPoint.Port); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            if (mServer != null)
                mServer.Stop();
        }

        bool CheckCaller(PlasticMethods method, PlasticMethodCall methodCall)
        {
            // Asked before signing in, with empty credentials.
            if (method == PlasticMethods.GetWorkingMode || method == PlasticMethods.GetSeid)
                return false;

            Credentials credentials = CmCallContext.Current.GetCredentials();
            SEID user = credentials == null ? null : credentials.User;

            mSecurityHandler.GetSEID(user == null ? string.Empty : user.Data, user == null ? null : user.Password);
            return true;
        }

        static int GetFreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool IsListening(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveTcpListeners().Any(endPoint => endPoint.Port == port);
        }

        readonly Store mStore = new Store();
        readonly SecurityHandler mSecurityHandler;
        readonly int mPort;
        IPlasticProtocolServer mServer;
    }
}
