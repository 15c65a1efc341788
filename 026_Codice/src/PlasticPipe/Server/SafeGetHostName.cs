using System;
using System.Net;

namespace PlasticPipe.Server
{
    internal static class SafeGetHostName
    {
        internal static string Get()
        {
            string result = null;

            try
            {
                // Resolving the local host name gives the local host entry. The result can be a literal
                // address, which is thrown away.
                result = Dns.GetHostEntry(Dns.GetHostName()).HostName;

                // sometimes returns an ip instead of a machine name...
                IPAddress ip;
                if (IPAddress.TryParse(result, out ip))
                    result = null;
            }
            catch
            {
                // Machine name resolution can fail for any reason.
                // Catch it and fallback to the next method
            }

            // Falls back to the NetBIOS machine name when DNS fails or gives no usable name.
            if (result == null || result == "")
            {
                result = Environment.MachineName;
            }

            return result;
        }
    }
}
