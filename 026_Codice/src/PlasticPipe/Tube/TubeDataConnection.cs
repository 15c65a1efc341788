/*
 * Opens a data connection to a Plastic server through the tube relay on port 9999. The
 * configuration comes from SetPlasticTubeConfiguration when set, otherwise from the tube.conf
 * reader, otherwise a CmException is raised. CreateTubeDataConnection connects the socket and
 * negotiates TLS over it. It then sends a CreateDataConnPacket naming the target host and waits
 * for a CreateDataConnResponsePacket. On success it returns the raw client plus the host name the
 * relay reported; on any failure it closes the socket and rethrows.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils;
using PlasticPipe.Client;

namespace PlasticPipe.Tube
{
    public static class TubeDataConnection
    {
        public static void SetPlasticTubeConfiguration(PlasticTubeConfiguration conf)
        {
            mTubeConf = conf;
        }

        /// <summary>
        /// True only for a configuration set explicitly; a usable tube.conf file does not make this
        /// return true.
        /// </summary>
        public static bool IsConfigured()
        {
            return mTubeConf != null;
        }

        public static ReusableTcpClient CreateTubeDataConnection(
            PlasticServer plasticServer,
            int connTimeoutMillisec,
            DnsResolveNameToIp dnsNameToIp,
            out string remoteHostname)
        {
            PlasticTubeConfiguration tubeConfig = GetTubeConfiguration();

            CodeTimer ct = new CodeTimer();
            ct.Start("total");

            ct.Start("socketConn");
            ReusableTcpClient tcpClient = ReusableTcpClient.ConnectTo(
                dnsNameToIp.Resolve(tubeConfig.Server),
                TUBE_LISTENING_PORT,
                tubeConfig.Server,
                connTimeoutMillisec);

            tcpClient.Client.NoDelay = true;
            ct.Stop("socketConn");

            mLog.InfoFormat("CreateTubeDataConnection to host: {0}. IP: {1}. ", tubeConfig.Server, dnsNameToIp.Resolve(tubeConfig.Server));

            // The NetworkStream is created without owning the socket. Closing it and the SslStream
            // over it in the finally block therefore leaves the returned client's socket open.
            NetworkStream ntwkStream = new NetworkStream(tcpClient.Client, false);
            SslStream sslStream = new SslStream(
                ntwkStream,
                false,
                new RemoteCertificateValidationCallback(TubeSslCertificateValidator.Validate));

            PlasticBinaryWriter writer = null;
            BinaryReader reader = null;

            try
            {
                ct.Start("authenticate");
                // Certificate revocation is checked only when the configured server is the default
                // tube server.
                sslStream.AuthenticateAsClient(
                    tubeConfig.Server,
                    null,
                    EnableSslProtocols.All,
                    tubeConfig.Server == "tube.example");

                mLog.DebugFormat("Negotiated SSL connection using protocol {0}", sslStream.SslProtocol);
                ct.Stop("authenticate");

                writer = new PlasticBinaryWriter(sslStream);
                reader = new BinaryReader(sslStream);

                ct.Start("handshake");
                remoteHostname = PerformHandshake(tubeConfig, plasticServer.Host, reader, writer);
                mLog.InfoFormat("CreateTubeDataConnection to {0} {1} ms. Connect socket {2} ms. SSL auth {3} ms. Handshake {4} ms. ",
                    plasticServer.Host, ct.Stop("total"), ct.Get("socketConn"), ct.Get("authenticate"), ct.Stop("handshake"));

                return tcpClient;
            }
            catch
            {
                // No client is returned when TLS or the handshake fails, so the socket is closed
                // here before the exception propagates.
                tcpClient.Close();
                throw;
            }
            finally
            {
                ntwkStream.Close();

                sslStream.Close();

                // http://stackoverflow.com/questions/1349088/binarywriter-and-the-using-statement
                if (writer != null && PlatformIdentifier.IsWindows())
                    writer.Close();

                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Sends user, password and target host in one packet, then expects exactly one reply. The
        /// reply's leading type byte is read here because CreateDataConnResponsePacket.Read starts
        /// after that byte. A wrong type or a non-OK result becomes a logged exception; on success
        /// the host name sent back by the relay is returned.
        /// </summary>
        static string PerformHandshake(
            PlasticTubeConfiguration tubeConfig,
            string host,
            BinaryReader reader,
            PlasticBinaryWriter writer)
        {
            CodeTimer ct = new CodeTimer();
            ct.Start("total");

            CreateDataConnPacket packet =
                CreateDataConnPacket.Build(
                    tubeConfig.UserName,
                    tubeConfig.Password,
                    host);

            //write does a flush
            ct.Start("SendTubeLogin");
            packet.Write(writer);
            ct.Stop("SendTubeLogin");

            ct.Start("WaitForLogin");
            TubeMessagesTypes msgType = (TubeMessagesTypes)reader.ReadByte();

            if (!msgType.Equals(TubeMessagesTypes.CREATE_DATA_CONN_RESP))
            {
                throw BuildException(string.Format(
                    "Can't connect to plastic tube. Unexpected message type {0}",
                    msgType));
            }

            CreateDataConnResponsePacket responsePacket = new CreateDataConnResponsePacket();
            responsePacket.Read(reader);
            ct.Stop("WaitForLogin");

            if (!responsePacket.Result.Equals(TubeResultStatus.OK))
                throw BuildException(string.Format("Can't establish tube data connection: {0}",
                    responsePacket.ErrorMsg));

            ct.Stop("total");
            mLog.DebugFormat("TubeDataConnection Handshake {0} ms. SendTubeLogin {1} ms. WaitForLogin {2} ms",
                ct.Get("total"), ct.Get("SendTubeLogin"), ct.Get("WaitForLogin"));
            return responsePacket.Hostname;
        }

        /// <summary>
        /// An explicitly set configuration wins. Otherwise the file is read again on each call, so
        /// edits to it apply to the next connection.
        /// </summary>
        static PlasticTubeConfiguration GetTubeConfiguration()
        {
            if (mTubeConf != null)
                return mTubeConf;

            PlasticTubeConfiguration tubeConfigFromFile =
                PlasticTubeConfigurationReader.ReadConfiguration();

            if (tubeConfigFromFile != null)
                return tubeConfigFromFile;

            throw new CmException("TUBE_CONF_UNAVAILABLE");
        }

        /// <summary>
        /// Logs and returns the exception instead of throwing it, so callers write throw
        /// BuildException(...) and the compiler sees the exit.
        /// </summary>
        static Exception BuildException(string message)
        {
            mLog.Error(message);
            return new Exception(message);
        }

        static PlasticTubeConfiguration mTubeConf = null;

        static ILog mLog = LogManager.GetLogger("Tube");

        const int TUBE_LISTENING_PORT = 9999;
    }
}
