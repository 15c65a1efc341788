/*
 * Holds a user name, password and server for a tube connection. The constructor always sets the
 * port to TUBE_SERVER_PORT, and all four fields stay public and writable afterwards.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class PlasticTubeConfiguration
    {
        public const int TUBE_SERVER_PORT = 9999;

        public string UserName;
        public string Password;
        public string Server;
        public int Port;

        public PlasticTubeConfiguration(string userName, string password, string server)
        {
            UserName = userName;
            Password = password;
            Server = server;
            Port = TUBE_SERVER_PORT;
        }
    }
}
