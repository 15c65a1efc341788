/*
 * Enumerations that describe a Windows host: architecture, version, platform id, suite flags,
 * product type and some build numbers.
 */
using System;
using System.Windows.Forms;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Utils
{
    public enum OSArchitecture
    {
        x86,
        x64
    }

    public enum OSVersion
    {
        Win32s,
        Win95,
        Win98,
        WinME,
        WinNT351,
        WinNT4,
        Win2000,
        WinXP,
        Win2003,
        WinXPx64,
        WinCE,
        Vista,
        Win2008,
        Win2008R2,
        Win7,
        Win8,
    }

    public enum OSPlatformId
    {
        Win32s,
        Win32Windows,
        Win32NT,
        WinCE
    };

    /// <summary>
    /// Each suite is a separate bit, so several suites combine in one value, and None is zero.
    /// </summary>
    [Flags]
    public enum OSSuites
    {
        None = 0x00000000,
        SmallBusiness = 0x00000001,
        Enterprise = 0x00000002,
        BackOffice = 0x00000004,
        Communications = 0x00000008,
        Terminal = 0x00000010,
        SmallBusinessRestricted = 0x00000020,
        EmbeddedNT = 0x00000040,
        Datacenter = 0x00000080,
        SingleUserTS = 0x00000100,
        Personal = 0x00000200,
        Blade = 0x00000400,
        EmbeddedRestricted = 0x00000800,
    };

    /// <summary>
    /// Invalid is zero, the default of an unset field.
    /// </summary>
    public enum OSProductType
    {
        Invalid = 0,
        Workstation = 1,
        DomainController = 2,
        Server = 3,
    };

    /// <summary>
    /// These members have explicit values that are not in sequence. Casting a build number gives a
    /// named member only for 0, 2195, 2600 and 3790.
    /// </summary>
    public enum OSBuildNumber
    {
        None = 0,
        Win2000SP4 = 2195,
        WinXPSP2   = 2600,
        Win2003SP1 = 3790,
    };
}
