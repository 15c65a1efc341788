/*
 * Caches, per server host and port, which versions the server supports of the call context message
 * and of each change-in-call-context message. Setters record the values, and getters return false
 * with version 0 when nothing has been recorded. One lock guards both maps, so a single instance
 * can be shared across threads and connections.
 */
using System.Collections.Generic;

using static PlasticPipe.PlasticProtocol.Client.ClientTransport;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client
{
    public class CallContextMsgSupportByServer : ICallCtxMsgVersionSupportedByServer
    {
        bool ICallCtxMsgVersionSupportedByServer.GetChgMsgSupportedVersion(
            PlasticServer server,
            ChangeInCallContext msgType,
            out byte version)
        {
            lock(mLock)
            {
                version = 0;

                Dictionary<ChangeInCallContext, byte> serverChgMsgSupportedVersions;

                // No entry for this server means nothing is known yet, not that the message is
                // unsupported.
                if (!mChangeMsgSupportedVersions.TryGetValue(GetKey(server), out serverChgMsgSupportedVersions))
                    return false;

                if (!serverChgMsgSupportedVersions.TryGetValue(msgType, out version))
                    return false;

                return true;
            }
        }

        void ICallCtxMsgVersionSupportedByServer.SetChgMsgSupportedVersion(
            PlasticServer server,
            ChangeInCallContext msgType,
            byte version)
        {
            lock (mLock)
            {
                Dictionary<ChangeInCallContext, byte> serverChgMsgSupportedVersions;

                // The inner map for a server is created on the first set and reused after that.
                if (!mChangeMsgSupportedVersions.TryGetValue(GetKey(server), out serverChgMsgSupportedVersions))
                {
                    serverChgMsgSupportedVersions = new Dictionary<ChangeInCallContext, byte>();
                    mChangeMsgSupportedVersions.Add(GetKey(server), serverChgMsgSupportedVersions);
                }

                // The indexer assignment overwrites any earlier version stored for the same
                // message type.
                serverChgMsgSupportedVersions[msgType] = version;
            }
        }

        bool ICallCtxMsgVersionSupportedByServer.GetCallContextMsgSupportedVersion(PlasticServer server, out byte version)
        {
            lock (mLock)
            {
                if (mCallContextSupportedVersions.TryGetValue(GetKey(server), out version))
                    return true;

                version = 0;
                return false;
            }
        }

        void ICallCtxMsgVersionSupportedByServer.SetCallContextMsgSupportedVersion(PlasticServer server, byte version)
        {
            lock (mLock)
            {
                // The last write wins; the new version is not compared with any version stored
                // before.
                mCallContextSupportedVersions[GetKey(server)] = version;
            }
        }

        /// <summary>
        /// Servers are told apart only by host and port: Host "srv" with Port 8087 gives
        /// "srv:8087", and the protocol plays no part.
        /// </summary>
        static string GetKey(PlasticServer server)
        {
            return server.Host + ":" + server.Port;
        }

        /// <summary>
        /// The outer key is the host:port string from GetKey; the inner key is the message type.
        /// </summary>
        Dictionary<string, Dictionary<ChangeInCallContext, byte>> mChangeMsgSupportedVersions =
            new Dictionary<string, Dictionary<ChangeInCallContext, byte>>();

        Dictionary<string, byte> mCallContextSupportedVersions = new Dictionary<string, byte>();

        object mLock = new object();
    }
}
