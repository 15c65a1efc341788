/*
 * Picks the local user-identity provider for the running platform: the Windows variant on Windows,
 * the Unix variant everywhere else.
 */
using Codice.CM.SEIDInfo;
using Codice.Utils;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    internal static class SEIDInfoBuilder
    {
        internal static Codice.CM.SEIDInfo.ISEIDInfo Build()
        {
            if (PlatformIdentifier.IsWindows())
                return new Codice.CM.SEIDInfo.WinSEIDInfo();

            return new Codice.CM.SEIDInfo.UnixSEIDInfo();
        }
    }
}
