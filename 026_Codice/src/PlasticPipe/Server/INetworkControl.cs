/*
 * Declares two server-side abstractions. One pauses, resumes and stops the acceptance of
 * connections. The other wraps a socket with an asynchronous Begin/End receive, client and
 * endpoint details, a stream stack, byte and time counters, and an identifier.
 */
using System;
using System.Net.Sockets;

namespace PlasticPipe.Server
{
    interface INetworkControl
    {
        void PauseAccept();
        void RestartAccept();

        void Stop();
    }

    public interface IServerSideSocket
    {
        void BeginReceive(
            byte[] buffer,
            AsyncCallback callback);

        /// <summary>
        /// Pairs with BeginReceive and is called with the IAsyncResult passed to its callback;
        /// errorCode carries the socket status.
        /// </summary>
        void EndReceive(IAsyncResult ar, out SocketError errorCode);

        bool IsAlive();

        System.Net.IPAddress GetClientAddress();

        string GetLocalEndPoint();

        StreamStack CreateNetworkStream();

        long GetWrittenBytes();
        long GetReadBytes();
        long GetWriteTime();
        long GetReadTime();

        void Close();

        long GetSocketId();

        string GetUnderlyingProtocol();
    }
}
