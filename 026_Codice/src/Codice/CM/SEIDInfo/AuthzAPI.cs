using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Codice.CM.SEIDInfo
{
    /// <summary>
    /// Windows Authz wrapper that lists the group SIDs of a user.
    /// </summary>
    public class AuthzAPI
    {
        [DllImport("authz.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool AuthzInitializeResourceManager(
            Int32 flags,
            IntPtr pfnAccessCheck,
            IntPtr pfnComputeDynamicGroups,
            IntPtr pfnFreeDynamicGroups,
            string name,
            out IntPtr rm
        );

        [DllImport("authz.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool AuthzInitializeContextFromSid(
            Int32 Flags,
            sbyte[] userSid,
            IntPtr AuthzResourceManager,
            IntPtr pExpirationTime,
            LUID Identitifier,
            IntPtr DynamicGroupArgs,
            out IntPtr pAuthzClientContext
        );

        [DllImport("authz.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool AuthzGetInformationFromContext(
            IntPtr hAuthzClientContext,
            Int32 InfoClass,
            int BufferSize,
            out Int32 pSizeRequired,
            IntPtr Buffer
        );

        [DllImport("authz.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern bool AuthzFreeContext(
            IntPtr AuthzClientContext
        );

        [DllImport("authz.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern bool AuthzFreeResourceManager(
            IntPtr rm
        );

        /// <summary>
        /// Resolves the user name to a SID through the given domain controller, then expands its
        /// groups.
        /// </summary>
        public static List<string> GetSidGroups(
            string dc,
            string userName)
        {
            string sid = NetWorkAPI.GetSIDFromName(userName, dc);

            sbyte[] sid_bytes = SidConverter.ConvertToSbyteSid(sid);

            return GetSidGroupsFromSid(sid_bytes);
        }

        /// <summary>
        /// Returns the group SIDs as strings, or an empty list when the context reports no group
        /// data. Win32 failures are thrown with the error code.
        /// </summary>
        static List<string> GetSidGroupsFromSid(sbyte[] sid_bytes)
        {
            List<string> result = new List<string>();

            IntPtr context = IntPtr.Zero;
            IntPtr resMgr = IntPtr.Zero;
            IntPtr pInfo = IntPtr.Zero;

            try
            {
                bool success = AuthzInitializeResourceManager(
                    (int)AuthzResourceManagerFlags.NO_AUDIT,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    string.Empty,
                    out resMgr);

                if (!success)
                    ThrowLastError();

                success = AuthzInitializeContextFromSid(
                    (int)AuthzContextFlags.NONE,
                    sid_bytes,
                    resMgr,
                    IntPtr.Zero,
                    new LUID(),
                    IntPtr.Zero,
                    out context);

                if (!success)
                    ThrowLastError();

                // First call with a zero-size buffer only asks for the size needed.
                Int32 sizeNeeded = 0;

                success = AuthzGetInformationFromContext(
                    context,
                    (int)AuthContextInformation.AuthzContextInfoGroupsSids,
                    0,
                    out sizeNeeded,
                    IntPtr.Zero);

                // Any result other than "insufficient buffer" with a positive size means there is
                // nothing to read. A plain failure throws, and a success returns the empty list.
                if (!IsInsufficientBufferException(success, sizeNeeded))
                {
                    if (!success)
                        ThrowLastError();

                    return result;
                }

                pInfo = Marshal.AllocHGlobal(sizeNeeded);

                success = AuthzGetInformationFromContext(
                    context,
                    (int)AuthContextInformation.AuthzContextInfoGroupsSids,
                    sizeNeeded,
                    out sizeNeeded,
                    pInfo);

                if (!success)
                    ThrowLastError();

                TOKEN_GROUPS groups =
                    (TOKEN_GROUPS)Marshal.PtrToStructure(pInfo, typeof(TOKEN_GROUPS));

                // The SID_AND_ATTR array starts where the groups field would sit. That is the
                // struct size minus one pointer, for example 16 - 8 = 8 bytes on 64-bit.
                IntPtr pSidAndAttributes =
                    new IntPtr(pInfo.ToInt64() +
                    Marshal.SizeOf(typeof(TOKEN_GROUPS)) - Marshal.SizeOf(typeof(IntPtr)));

                for (Int32 nIndex = 0; nIndex < groups.groupCount; nIndex++)
                {
                    SID_AND_ATTR sidAndAttr =
                        (SID_AND_ATTR)Marshal.PtrToStructure(pSidAndAttributes, typeof(SID_AND_ATTR));

                    // Moves the pointer one array element forward per group.
                    pSidAndAttributes =
                        new IntPtr(pSidAndAttributes.ToInt64() +
                        Marshal.SizeOf(typeof(SID_AND_ATTR)));

                    string sSID = "";
                    NetWorkAPI.ConvertSidToStringSid(
                         sidAndAttr.pSid, ref sSID);

                    result.Add(sSID);
                }
            }
            finally
            {
                // Release happens in reverse order of creation: the context first, then the
                // resource manager, then the buffer. A failing free throws from finally and skips
                // the frees after it.
                if (context != IntPtr.Zero)
                {
                    bool success = AuthzFreeContext(context);
                    if (!success)
                        ThrowLastError();
                }

                if (resMgr != IntPtr.Zero)
                {
                    bool success = AuthzFreeResourceManager(resMgr);
                    if (!success)
                        ThrowLastError();
                }

                if (pInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Win32 ERROR_INSUFFICIENT_BUFFER (122).
        /// </summary>
        const int ERROR_INSUFFICIENT_BUFFER = 0x7A;

        static bool IsInsufficientBufferException(
            bool success,
            Int32 sizeNeeded)
        {
            // GetLastWin32Error works here only because the size query is declared with
            // SetLastError = true.
            return
                !success &&
                sizeNeeded > 0 &&
                Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER;
        }

        static void ThrowLastError()
        {
            int error = Marshal.GetLastWin32Error();
            Win32Exception ex = new Win32Exception(error);
            throw new Exception(
                "Authz error " + error.ToString() + ": " + ex.Message, ex);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct LUID
        {
            public UInt32 LowPart;
            public Int32 HighPart;
        }

        [Flags]
        enum AuthzResourceManagerFlags : int
        {
            NONE = 0x00000000,

            // Disables Windows auditing.
            NO_AUDIT = 0x00000001,

            // Access checks will be performed under the impersonation token. 
            // Generating audits using RM generated context structures created under
            // this mode will fail wiith ERROR_CANT_IMPERSONATE. Hence, auditing
            // should be turned off when using this flag.
            INITIALIZE_UNDER_IMPERSONATION = 0x00000002,
            VALID_INIT_FLAGS = (NO_AUDIT | INITIALIZE_UNDER_IMPERSONATION),
        }

        [Flags]
        enum AuthzContextFlags : int
        {
            NONE = 0x00000000,

            // Signifies that the client context creation should not expand the token groups.
            // If this flag is set, AuthzGetInformationFromCOntext call with 
            // AuthzContextInfoGroupsSids and AuthzContextInfoRestrictedGroupsSids calls will return
            // only the 2 SIDS that were passed to AuthzInitializeContextFromSid.
            SKIP_TOKEN_GROUPS = 0x00000002,

            // Signifies that the server side username is available. If provided, this information is 
            // used to query domain local groups and restricted SID list. For a local machine account,
            // the machine should be joined to a domain and the domain controller should be available
            // for querying this information. For domain accounts, the DC for the account's domain
            // should be contactable.
            // 
            // NOTE THAT ENABLING THIS FLAG COULD RESULT IN A PERFORMANCE HIT DUE TO GROUP EXPANSION VIA LDAP
            REQUIRE_S4U_LOGON = 0x00000004,

            // If set, the privilege information is computed at context creation - hence  
            // AuthzGetInfromationFromContext calls for privileges will not fail.
            // NOTE THAT SETTING THIS FLAG CAN INCUR ADDITIONAL PERFORMANCE HIT
            // AS PRIVILEGES INFORMATION HAS TO BE COMPUTED UPFRONT
            COMPUTE_PRIVILEGES = 0x00000008,
        }

        /// <summary>
        /// Values follow the Authz information class numbering, so GroupsSids is 2.
        /// </summary>
        enum AuthContextInformation
        {
            AuthzContextInfoUserSid = 1,
            AuthzContextInfoGroupsSids,
        }

        /// <summary>
        /// Layout of the header of a native TOKEN_GROUPS: a count followed by the first array
        /// element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        sealed class TOKEN_GROUPS
        {
            public int groupCount = 0;
            public IntPtr groups = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        sealed class SID_AND_ATTR
        {
            public IntPtr pSid = IntPtr.Zero;
            public int attrs = 0;
        }
    }
}
