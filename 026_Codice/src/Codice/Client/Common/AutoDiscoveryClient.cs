using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common
{
    public class AutoDiscoveryClient
    {
        /// <summary>
        /// Every server accepted so far; it is kept for the whole lifetime so that repeated replies
        /// from the same server are dropped in AddDiscoveredServer.
        /// </summary>
        private List<DiscoveredServer> mDiscoveredServers = new List<DiscoveredServer>();
        /// <summary>
        /// Servers added since the last GetNewDiscoveredServers call; that call empties it, so each
        /// server is handed out once.
        /// </summary>
        private List<DiscoveredServer> mNewDiscoveredServers = new List<DiscoveredServer>();

        /// <summary>
        /// Guards both lists and mIsRunning, which the receive thread, the broadcast thread and
        /// callers all touch.
        /// </summary>
        private object mLock = new object();

        private UdpClient mUdpSocket;
        /// <summary>
        /// Starts true so that the first SendBroadcast in Start is not skipped; Stop sets it to
        /// false and nothing sets it back.
        /// </summary>
        private bool mIsRunning = true;

        const int AUTODISCOVERY_PORT = 20000;

        /// <summary>
        /// The probe payload sent to every broadcast address; replies are expected to start with
        /// ACK or NAK.
        /// </summary>
        public static byte[] GET_VERSION_COMMAND = new byte[] {3, 2, 3};
        
        private static ILog mLog = LogManager.GetLogger("AutodiscoveryClient");

        /// <summary>
        /// Returns a snapshot copy and clears the pending list under the same lock, so a server
        /// added concurrently lands either in this result or in the next one, never in both.
        /// </summary>
        public List<DiscoveredServer> GetNewDiscoveredServers()
        {
            lock (mLock)
            {
                List<DiscoveredServer> result =
                    new List<DiscoveredServer>(mNewDiscoveredServers);
                mNewDiscoveredServers.Clear();
                return result;
            }
        }
        
        /// <summary>
        /// The socket must exist before the two work items are queued, because both use mUdpSocket;
        /// the first broadcast is sent synchronously on the caller's thread, so an error that is
        /// not an unreachable-server error propagates out of Start.
        /// </summary>
        public void Start()
        {
            mUdpSocket = new UdpClient();
            mUdpSocket.EnableBroadcast = true;

            SendBroadcast();

            System.Threading.ThreadPool.QueueUserWorkItem(Work);
            System.Threading.ThreadPool.QueueUserWorkItem(KeepSendingBroadcasts);
        }

        /// <summary>
        /// The flag is cleared before the socket is closed, so the broadcast loop and SendBroadcast
        /// stop at their next IsRunning check rather than sending on a closed socket.
        /// </summary>
        public void Stop()
        {
            mLog.InfoFormat("Stopping");

            StopRunning();

            try
            {
                mUdpSocket.Close();
            }
            catch(Exception ex)
            {
                mLog.Error("Error closing UDP socket " + ex.Message);
                // if it fails we don't care. The discovery client is finishing and we are exiting
            }
        }

        /// <summary>
        /// Runs on a thread pool thread and blocks on each receive; the loop only exits when an
        /// exception escapes, for example once Stop closes the socket or SafeReceive gives up.
        /// </summary>
        void Work(object s)
        {
            try
            {
                while (true)
                {
                    UdpReceiveResult receiveResult = SafeReceive(mUdpSocket).GetAwaiter().GetResult();

                    byte[] receivedData = receiveResult.Buffer;

                    // Replies are decoded as UTF-8 text; the whole datagram is one message.
                    string receivedRequest = Encoding.UTF8.GetString(
                            receivedData, 0, receivedData.Length);

                    mLog.DebugFormat("Received from {0,-30} [{1}] ",
                        receiveResult.RemoteEndPoint, receivedRequest);

                    ProcessResponse(receivedRequest);
                }
            }
            catch (Exception e)
            {
                mLog.Error("Error discovering Unity VCS servers: " + e.Message);
            }
        }

        /// <summary>
        /// Makes up to UDP_OP_RETRIES (3) receive attempts. Each SocketException is logged and
        /// retried, except OperationAborted, which is rethrown at once. After three failures the
        /// last exception is thrown. Exceptions of any other type propagate immediately.
        /// </summary>
        async Task<UdpReceiveResult> SafeReceive(UdpClient client)
        {
            Exception lastException = null;
            for (int i=0; i<UDP_OP_RETRIES; i++)
            {
                try
                {
                    return await client.ReceiveAsync();
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.OperationAborted)
                        throw; // breaks loop retry, the client is stopping

                    lastException = ex;
                    mLog.ErrorFormat(
                        "Error trying to receive {0}. Error code: {1}. " +
                        "Retrying", ex.Message, ex.SocketErrorCode);
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Sorts a reply by its prefix using an ordinal comparison. Only ACK replies add servers;
        /// NAK replies and anything else are only logged.
        /// </summary>
        void ProcessResponse (string request)
        {
            if (request.StartsWith("ACK", StringComparison.Ordinal))
            {
                ProcessAck(request);
            }
            else if (request.StartsWith("NAK", StringComparison.Ordinal))
            {
                mLog.Error("AutoDiscovery::INVALID REQUEST, received NAK");
                //Server responded to a request different from our GET_VERSION_COMMAND !!!
                // this is a useless answer for us...
            }
            else
            {
                mLog.Error("AutoDiscovery::Garbage received???");
            }
        }

        /// <summary>
        /// Expects space-separated fields, for example "ACK host 8087 v1", which gives address
        /// "host", port 8087 and version "v1". Fewer than four fields or a non-numeric port throws,
        /// and the reply is logged and dropped. Fields after the fourth are ignored.
        /// </summary>
        private void ProcessAck(string receivedData)
        {
            try
            {
                // Just to remember the structure used for the ACK request
                // command id / IP address / port / version
                string[] chunks = receivedData.Split(' ');

                string address = chunks[1];
                string port = chunks[2];
                string version = chunks[3];
                
                DiscoveredServer aux = new DiscoveredServer(
                    address, int.Parse(port), 
                    version);

                AddDiscoveredServer(aux);
            }
            catch (Exception e)
            {   
                mLog.ErrorFormat("Error parsing received data: {0}", e.Message);
                //malformed command received
            }
        }

        /// <summary>
        /// A server counts as a duplicate only when address, port and version all match, so the
        /// same host replying with another version is added as a new entry; the check is a linear
        /// scan under mLock.
        /// </summary>
        private void AddDiscoveredServer(DiscoveredServer newServer)
        {
            lock (mLock)
            {
                foreach (DiscoveredServer aux in mDiscoveredServers)
                {
                    if (newServer.Address == aux.Address &&
                        newServer.Port == aux.Port &&
                        newServer.Version == aux.Version)
                    {
                        return; // already exists
                    }
                }

                mDiscoveredServers.Add(newServer);

                mNewDiscoveredServers.Add(newServer);
            }
        }

        bool IsRunning()
        {
            lock (mLock)
            {
                return mIsRunning;
            }
        }

        void StopRunning ()
        {
            lock (mLock)
            {
                mIsRunning = false;
            }
        }

        /// <summary>
        /// Resends the probe every 2000 ms until Stop clears the flag; any exception ends the loop
        /// for good and is logged at info level.
        /// </summary>
        void KeepSendingBroadcasts(object o)
        {
            try
            {
                while (IsRunning())
                {
                    SendBroadcast();

                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                mLog.InfoFormat(
                    "Error caught while sending broadcasts. {0}", ex.Message);
                // dirty, it will capture closed socket exceptions and such
                // on Dispose
            }
        }

        /// <summary>
        /// The broadcast list is rebuilt on every call, so interfaces that appear later are picked
        /// up on the next round.
        /// </summary>
        void SendBroadcast()
        {
            IPEndPoint theBroadcastAddr;
            foreach (IPAddress bcast in GetBroadcasts())
            {
                // Checked for each address so that Stop interrupts a round partway through the
                // list.
                if (!IsRunning())
                {
                    break;
                }

                theBroadcastAddr =
                    new IPEndPoint(bcast, AUTODISCOVERY_PORT);

                mLog.DebugFormat("Sending broadcast to {0}", bcast);

                try
                {
                    mUdpSocket.Send(
                        GET_VERSION_COMMAND, GET_VERSION_COMMAND.Length,
                        theBroadcastAddr);
                }
                catch(SocketException ex)
                {
                    // Failures that CmSocketError classifies as unreachable affect only this
                    // address; any other socket error is rethrown to Start or
                    // KeepSendingBroadcasts.
                    if (CmSocketError.IsUnreachableServerError(ex))
                    {
                        mLog.WarnFormat(
                            "Error trying to broadcast to {0}. {1}",
                            bcast, ex.Message);
                        continue;
                    }
                    else
                        throw;
                }
            }
        }

        List<IPAddress> GetBroadcasts()
        {
            // can't use the 255.255.255.255 broadcast address in Mono, it won't work.
            // https://github.com/dotnet/corefx/issues/20716
            // https://github.com/dotnet/corefx/pull/21152
            List<IPAddress> result = BroadcastAddrs.Get();

            IPAddress catchAllBroadcast = System.Net.IPAddress.Parse("255.255.255.255");
            // 255.255.255.255 will be broadcasted by all interfaces including localhost.

            if (!result.Contains(catchAllBroadcast))
                result.Add(catchAllBroadcast);

            return result;
        }

        /// <summary>
        /// Derives one broadcast address per IPv4 unicast address of every network interface.
        /// </summary>
        static class BroadcastAddrs
        {
            /// <summary>
            /// Interfaces are not filtered by status; their OperationalStatus is only logged. IPv6
            /// addresses are skipped.
            /// </summary>
            internal static List<IPAddress> Get()
            {
                // Once IPv4Mask throws NotImplementedException, this flag makes every later
                // address in the same call use the guessed classful mask without trying IPv4Mask
                // again.
                bool bShouldCopyMaskFromAddr = false;
                List<IPAddress> result = new List<IPAddress>();

                foreach (System.Net.NetworkInformation.NetworkInterface adapter
                        in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastIPAddressInformation
                        in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily !=
                            System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        IPAddress mask;
                        if (bShouldCopyMaskFromAddr)
                        {
                            mask = BroadcastAddrs.GuessNetworkMask.GetSubnetmask(
                                unicastIPAddressInformation.Address);
                        }
                        else
                        {
                            try
                            {
                                mask = unicastIPAddressInformation.IPv4Mask;
                            }
                            catch (System.NotImplementedException)
                            {
                                bShouldCopyMaskFromAddr = true;

                                mask = BroadcastAddrs.GuessNetworkMask.GetSubnetmask(
                                    unicastIPAddressInformation.Address);
                            }
                        }
                                
                        IPAddress broadcast = GetBroadcast(unicastIPAddressInformation.Address, mask);

                        // GetBroadcast returns null when the mask is missing or its length differs
                        // from the address, and such addresses add nothing.
                        if (broadcast == null)
                        {
                            continue;
                        }

                        mLog.DebugFormat(
                                "Will try with broadcast addr {0}. Adapter status: {1}",
                                broadcast, adapter.OperationalStatus);

                        result.Add(broadcast);
                    }
                }

                return result;
            }

            // from RFC-1219
            static IPAddress GetBroadcast(IPAddress addr, IPAddress mask)
            {
                // code found on https://stackoverflow.com/questions/37234007/how-to-calculate-broadcast-address
                if (addr == null || mask == null)
                    return null;

                byte[] addrBytes = addr.GetAddressBytes();
                byte[] maskBytes = mask.GetAddressBytes();

                if (addrBytes.Length != maskBytes.Length)
                    return null;

                byte[] broadcastBytes = new byte[addrBytes.Length];

                for (int i = 0; i < broadcastBytes.Length; i++)
                {
                    broadcastBytes[i] = (byte)(addrBytes[i] | (maskBytes[i] ^ 255));
                }

                return new IPAddress(broadcastBytes);
            }

            private static ILog mLog = LogManager.GetLogger("AutodiscoveryClient-BroadcastAddrs");

            static class GuessNetworkMask
            {
                internal static IPAddress GetSubnetmask(IPAddress ipaddress)
                {
                    uint first_octet = ReturnFirtsOctet(ipaddress);

                    if(first_octet >= 0 && first_octet <= 127)  return IPAddress.Parse("255.0.0.0");    /*  Class A */
		            if(first_octet >= 128 && first_octet <= 191) return IPAddress.Parse("255.255.0.0");  /*  Class B */
		            if(first_octet >= 192 && first_octet <= 223) return IPAddress.Parse("255.255.255.0");/*  Class C */

                    /* wrong ip address, should never happen */

                    return IPAddress.Parse("0.0.0.0");
                }

                static uint ReturnFirtsOctet(IPAddress ipAddress)
                {
                    byte [] ipBytes = ipAddress.GetAddressBytes();

                    return ipBytes[0];
                }

            }
        }

        /// <summary>
        /// Number of receive attempts that SafeReceive makes before it gives up.
        /// </summary>
        const int UDP_OP_RETRIES = 3;
    }

    /// <summary>
    /// Holds one discovery reply's address, port and version; it has no setters, so an instance
    /// never changes after construction.
    /// </summary>
    public class DiscoveredServer
    {
        public string Address { get { return mAddress; } }
        public int Port { get { return mPort; } }    
        public string Version { get { return mVersion; } }

        public DiscoveredServer(string address, int port, string version)
        {
            mAddress = address;
            mPort = port;
            mVersion = version;
        }

        private string mAddress;
        private int mPort;
        private string mVersion;
    }
}
