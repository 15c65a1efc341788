using System;

namespace PlasticGui.Configuration.TeamEdition
{
    public class ConfigurationDialogUserAssistant
    {
        public void OnServerChanged(string server)
        {
            mProposedServer = server ?? string.Empty;

            if (string.IsNullOrEmpty(server))
                return;

            string port = ExtractPort(server);

            if (string.IsNullOrEmpty(port))
                return;

            int portValue;

            // Non-numeric ports are ignored, so the remembered ports always hold text that
            // int.TryParse accepts, or the defaults.
            if (!int.TryParse(port, out portValue))
                return;

            if (IsSslServer(server))
                mSslPort = port;
            else
                mNonSslPort = port;
        }

        public void OnSslChanged(string server, bool sslEnabled)
        {
            if (string.IsNullOrEmpty(server))
            {
                mProposedServer = string.Empty;
                return;
            }

            string address = GetServerAddressWithoutProtocolAndPort(server);

            if (string.IsNullOrEmpty(address))
            {
                mProposedServer = server; 
                return;
            }

            if (sslEnabled)
            {
                mProposedServer = string.Format(
                    "{0}{1}:{2}", SSL_PROTOCOL, address, mSslPort);
                return;
            }

            mProposedServer = string.Format(
                "{0}:{1}", address, mNonSslPort);
        }

        public string GetProposedServer()
        {
            return mProposedServer;
        }

        public bool IsSslServer(string server)
        {
            if (string.IsNullOrEmpty(server))
                return false;

            return server.StartsWith(
                SSL_PROTOCOL, StringComparison.InvariantCultureIgnoreCase);
        }

        string ExtractPort(string server)
        {
            string serverWithoutPotocol = RemoveProtocolFromServerSpec(server);

            if (string.IsNullOrEmpty(serverWithoutPotocol))
                return null;

            string portSeparator = ":";

            int portSeparatorIndex = serverWithoutPotocol.LastIndexOf(portSeparator);

            if (portSeparatorIndex < 0 || portSeparatorIndex + 1 >= server.Length)
                return null;

            return serverWithoutPotocol.Substring(
                portSeparatorIndex + portSeparator.Length);
        }

        string GetServerAddressWithoutProtocolAndPort(string server)
        {
            if (string.IsNullOrEmpty(server))
                return server;

            string[] serverParts = RemoveProtocolFromServerSpec(server).Split(':');

            return serverParts[0];
        }

        string RemoveProtocolFromServerSpec(string serverSpec)
        {
            string protocolSeparator = "://";

            int protocolSeparatorIndex = serverSpec.IndexOf(protocolSeparator);

            // Without "://" the spec is returned unchanged, so plain "host:8087" keeps its port
            // for the callers to split.
            if (protocolSeparatorIndex < 0)
                return serverSpec;

            return serverSpec.Substring(
                protocolSeparatorIndex + protocolSeparator.Length);
        }

        /// <summary>
        /// Default ports, used until OnServerChanged records a typed port.
        /// </summary>
        string mSslPort = "8088";
        string mNonSslPort = "8087";

        const string SSL_PROTOCOL = "ssl://";

        string mProposedServer;
    }
}
