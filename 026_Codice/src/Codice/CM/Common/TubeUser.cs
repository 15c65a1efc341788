/*
 * Two small data holders: a named user with a connected flag, and a webadmin port with an HTTPS
 * flag, both set once in the constructor.
 */
namespace Codice.CM.Common
{
    public class TubeUser
    {
        public string Name;
        public bool Connected;
    }

    public class WebadminAddress
    {
        public readonly int Port;
        public readonly bool IsHttps;

        public WebadminAddress(int port, bool isHttps)
        {
            Port = port;
            IsHttps = isHttps;
        }
    }
}
