/*
 * Wraps one TLS connection to a tube server. Connect opens the socket with Nagle disabled, wraps
 * it in an SslStream checked by TubeSslCertificateValidator and authenticates. After that, Reader
 * and Writer lazily build a binary reader and writer over the stream. Connect must run before
 * Reader, Writer, IsSocketAlive or Read0Bytes, since each uses fields it sets. Read0Bytes probes
 * the socket with a zero-length receive under a temporary timeout, without consuming any bytes.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;

using Codice.CM.Common.Serialization;
using Codice.Utils;
using PlasticPipe.Client;
using Codice.LogWrapper;

namespace PlasticPipe.Tube
{
    public class TubeTcpClient
    {
        internal SslStream SslStream { get { return mSslStream; } }

        /// <summary>
        /// Created on first use and then reused, so all callers share one reader over the
        /// SslStream.
        /// </summary>
        public BinaryReader Reader
        {
            get
            {
                if (mBinaryReader == null)
                    mBinaryReader = new BinaryReader(mSslStream);

                return mBinaryReader;
            }
        }

        public PlasticBinaryWriter Writer
        {
            get
            {
                if (mBinaryWriter == null)
                    mBinaryWriter = new PlasticBinaryWriter(mSslStream);

                return mBinaryWriter;
            }
        }

        public void Connect(IPAddress ipAddress, int port, string host, int connTimeoutMillisec)
        {
            mReusableTcpClient = ReusableTcpClient.ConnectTo(
                ipAddress,
                port,
                host,
                connTimeoutMillisec);

            mReusableTcpClient.Client.NoDelay = true;

            // The SslStream leaves the inner stream open when closed, so closing the client is
            // what ends the connection.
            mSslStream = new SslStream(mReusableTcpClient.GetStream(), true,
                new RemoteCertificateValidationCallback(TubeSslCertificateValidator.Validate));

            // Revocation checking is enabled only for the default tube host, as in
            // TubeDataConnection.
            mSslStream.AuthenticateAsClient(
                host,
                null,
                EnableSslProtocols.All,
                host == "tube.example");

            mLog.DebugFormat("Negotiated SSL connection using protocol {0}", mSslStream.SslProtocol);
        }

        public void Close()
        {
            // Skipped when the client already reports itself disconnected; the reader is still
            // closed afterwards.
            if (mReusableTcpClient != null && mReusableTcpClient.Connected)
                mReusableTcpClient.Close();

            // http://stackoverflow.com/questions/1349088/binarywriter-and-the-using-statement
            if (mBinaryWriter != null && PlatformIdentifier.IsWindows())
                mBinaryWriter.Close();

            if (mBinaryReader != null)
                mBinaryReader.Close();
        }

        internal bool IsSocketAlive()
        {
            return mReusableTcpClient.IsAlive();
        }

        /// <summary>
        /// Returns Ok when the zero-length receive completes and Timedout when it hits the
        /// temporary timeout; any other socket error is logged and rethrown. The finally block
        /// restores the original receive timeout, so later reads keep their usual limit however
        /// this returns.
        /// </summary>
        internal ReadResult Read0Bytes(int timeoutMillisec)
        {
            // Only zero bytes are requested, so the buffer size has no effect on the result.
            byte[] buf = new byte[TUBE_SUITABLE_BUF_SIZE];

            int originalTimeout = mReusableTcpClient.ReceiveTimeout;
            try
            {
                mReusableTcpClient.ReceiveTimeout = timeoutMillisec;

                mReusableTcpClient.Client.Receive(
                    buf,
                    0, //offset
                    0, //numBytesToReceive,
                    SocketFlags.None);

                return ReadResult.Ok;
            }
            catch (SocketException se)
            {
                if (se.SocketErrorCode == SocketError.TimedOut)
                {
                    return ReadResult.Timedout;
                }

                mLog.DebugFormat("Read0Bytes. SocketException: {0}. ErrorCode: {1}", 
                    se.Message, se.SocketErrorCode);
                throw;
            }
            finally
            {
                mReusableTcpClient.ReceiveTimeout = originalTimeout;
            }
        }

        ReusableTcpClient mReusableTcpClient;
        SslStream mSslStream;
        BinaryReader mBinaryReader;
        PlasticBinaryWriter mBinaryWriter;

        static ILog mLog = LogManager.GetLogger("Tube");

        const int TUBE_SUITABLE_BUF_SIZE = 10;

        internal enum ReadResult { Ok, Timedout };
    }
}
