using System;

namespace PlasticPipe.Client
{
    /// <summary>
    /// A connection to a server kept in a HostConnectionPool between calls.
    /// </summary>
    public interface IClientConnection
    {
        void SetControlTime(DateTime controlTime);
        DateTime GetControlTime();
        bool IsAlive();
        void Release();
        void Cancel();
        void Close();
        long GetSentBytes();
        long GetRecvBytes();
        long GetSentMsec();
        long GetRecvMsec();
    }
}
