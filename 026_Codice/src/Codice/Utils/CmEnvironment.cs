using System;

namespace Codice.Utils
{
    /// <summary>
    /// The machine and user names the client reports to the server.
    /// </summary>
    public static class CmEnvironment
    {
        public static string MachineName
        {
            get { return Environment.MachineName; }
        }

        public static string UserName
        {
            get { return Environment.UserName; }
        }
    }
}
