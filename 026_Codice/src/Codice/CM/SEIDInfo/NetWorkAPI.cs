/*
 * Wraps Win32 network and security calls (netapi32 and advapi32) to find the domain controller and
 * to translate account names to SID strings and back. A lazily created shared instance looks up
 * the domain controller once in its constructor and caches it. The static lookups take a server
 * name, which may be that controller or null. GetSIDFromName and GetNameFromSID call the lookup
 * API in a loop: a first call with empty buffers reports the sizes needed, the buffers are
 * allocated, and the call is repeated. RPC failures (1722) are retried with a sleep. All other
 * failures end the lookup, and every path frees the unmanaged SID buffer. When
 * ConvertSidToStringSid throws, SidConverter turns the raw SID bytes into text instead.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;

namespace Codice.CM.SEIDInfo
{
    public class NetWorkAPI
    {
        /// <summary>
        /// Flag value meant for the flags argument of NetUserGetLocalGroups.
        /// </summary>
        public const int LG_INCLUDE_INDIRECT = 1;

        /// <summary>
        /// Creates the shared instance on first use, and its constructor does the domain-controller
        /// lookup, so the first call can block on the network; later calls return the same object.
        /// </summary>
        public static NetWorkAPI Get()
        {
            if (mInstance == null)
                mInstance = new NetWorkAPI();

            return mInstance;
        }

        /// <summary>
        /// Controller address cached when the instance was built, with a leading backslash prefix,
        /// or null when none was found.
        /// </summary>
        public string DomainController
        {
            get { return mDomainController; }
        }

        [DllImport("netapi32.dll")]
        public static extern int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resumehandle);

        [DllImport("netapi32.dll")]
        public static extern int NetGroupEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resumehandle);

        [DllImport("netapi32.dll")]
        public static extern int NetLocalGroupEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resumehandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Auto)]
        public static extern int DsGetDcName(
            [MarshalAs(UnmanagedType.LPTStr)] string ComputerName,
            [MarshalAs(UnmanagedType.LPTStr)] string DomainName,
            [In] GuidAsClass DomainGuid,
            [MarshalAs(UnmanagedType.LPTStr)] string SiteName,
            int Flags,
            out IntPtr pDCI);

        /// <summary>
        /// Releases buffers that the netapi32 calls return; the caller must call it once it has
        /// finished reading a buffer.
        /// </summary>
        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("netapi32.dll")]
        public static extern int NetUserGetGroups([MarshalAs(UnmanagedType.LPWStr)] string servername,
                     [MarshalAs(UnmanagedType.LPWStr)] string username,
                     int level,
                     out IntPtr bufptr,
                     int prefmaxlen,
                     out int entriesread,
                     out int totalentries);

        [DllImport("netapi32.dll")]
        public static extern int NetGroupGetUsers([MarshalAs(UnmanagedType.LPWStr)] string servername,
                      [MarshalAs(UnmanagedType.LPWStr)] string groupname,
                      int level,
                      out System.IntPtr bufptr,
                      int prefmaxlen,
                      out int entriesread,
                      out int totalentries,
                      out int resumehandle);

        [DllImport("netapi32.dll")]
        public static extern int NetUserGetLocalGroups([MarshalAs(UnmanagedType.LPWStr)] string servername,
                     [MarshalAs(UnmanagedType.LPWStr)] string username,
                     int level,
                     int flags,
                     out IntPtr bufptr,
                     int prefmaxlen,
                     out int entriesread,
                     out int totalentries);

        [DllImport("netapi32.dll")]
        public static extern int NetLocalGroupGetMembers([MarshalAs(UnmanagedType.LPWStr)] string servername,
                     [MarshalAs(UnmanagedType.LPWStr)] string localgroupname,
                     int level,
                     out IntPtr bufptr,
                     int prefmaxlen,
                     out int entriesread,
                     out int totalentries,
                     out int resumehandle);



        /// <summary>
        /// Called in a loop by GetSIDFromName: with an empty SID pointer and zero sizes it fails
        /// and writes the required byte and character counts back through the ref parameters.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LookupAccountName(
            [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string accountName,
            IntPtr sid,
            ref Int32 cbSid,
            StringBuilder referencedDomainName,
            ref Int32 cbReferencedDomainName,
            out SID_NAME_USE use
       );

        /// <summary>
        /// Used by GetNameFromSID in the same size-probing way; the size parameters are character
        /// counts for the name and domain buffers.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool LookupAccountSid(
            [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            IntPtr sid,
            [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder name,
            ref int cbName,
            StringBuilder referencedDomainName,
            ref int cbReferencedDomainName,
            out SID_NAME_USE use
         );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertSidToStringSid(
            IntPtr sid,
            [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid
        );

        /// <summary>
        /// Allocates the native SID that GetNameFromSID later frees in its finally block.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertStringSidToSid(
            [In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid,
            ref IntPtr sid
        );

        /// <summary>
        /// Runs exactly once per process through Get, so the domain controller is resolved only
        /// once and never refreshed.
        /// </summary>
        private NetWorkAPI()
        {
            mDomainController = GetDomainController();
        }

        private static string GetDomainController()
        {
            return GetDomainController(null);
        }

        /// <summary>
        /// Asks DsGetDcName for controller info and returns the controller address in UNC form. It
        /// returns null when there is no controller, when the address is empty, or when any step
        /// throws.
        /// </summary>
        public static string GetDomainController(string domainName)
        {
            IntPtr pdcInfo = IntPtr.Zero;
            string sDC = null;

            try
            {
                DOMAIN_CONTROLLER_INFO domainInfo;
                IntPtr dci = new IntPtr();
                // Computer name, domain GUID and site are passed as null and flags as 0, so only
                // domainName narrows the query.
                DsGetDcName(null, domainName, null, null, 0, out dci);

                // PtrToStructure copies the structure and its strings into managed memory, which
                // is why the native buffer can be freed on the next line, before any field is
                // read.
                domainInfo = (DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(dci, typeof(DOMAIN_CONTROLLER_INFO));
                NetApiBufferFree(dci);
                dci = IntPtr.Zero;

                string sdebugInfo = "Forest : " + domainInfo.DnsForestName + "\r\n";
                sdebugInfo += "DC-Site: " + domainInfo.DomainControllerName + "\r\n";
                sdebugInfo += " Client: " + domainInfo.ClientSiteName + "\r\n";
                log.Debug(sdebugInfo);

                sDC = domainInfo.DomainControllerAddress;
            }
            catch (Exception)
            {
                // Any failure in the lookup or the marshalling is treated as "no domain
                // controller", so callers only ever see null and no exception.
                log.Error("Error getting domain controller. Assuming that there is no Domain Controller");
                return null;
            }
            finally
            {
                if (!pdcInfo.Equals(IntPtr.Zero)) NetApiBufferFree(pdcInfo);
            }

            // An empty address counts the same as a missing one; both yield null.
            if (sDC == null || sDC == string.Empty)
            {
                log.Info("There is no Domain Controller on this machine");
                return null;
            }

            log.Info("Found Domain Controller: " + sDC);
            if (!sDC.StartsWith("\\"))
            {
                sDC = "\\\\" + sDC;
            }

            return sDC;
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the account is a
        /// group.
        /// </summary>
        public static string GetSIDFromName(string name, string dc)
        {
            bool bTmpUseless;
            return GetSIDFromName(name, dc, out bTmpUseless);
        }

        /// <summary>
        /// Returns the SID string for name as resolved on server dc (null means the local machine),
        /// or null if it can't be resolved; isGroup is true only on success for group-type
        /// accounts.
        /// </summary>
        public static string GetSIDFromName(string name, string dc, out bool isGroup)
        {
            isGroup = false;

            // 25 retries at 2500 ms each allow up to about 62.5 seconds of waiting on RPC failures
            // before giving up.
            const int MAX_CONEXION_RETRIES = 25;

            IntPtr pSID = IntPtr.Zero;
            int cbSID = 0;
            int cbDomainName = 0;
            SID_NAME_USE use = SID_NAME_USE.SidTypeUnknown;
            var DomainName = new System.Text.StringBuilder();
            int error = 0;
            string sSID = "";
            bool solved = false;
            int conectionRetries = 0;

            while (!solved)
            {
                // On the first pass pSID is zero and both sizes are 0, so the call is expected to
                // fail with 122 and report the sizes needed.
                solved = LookupAccountName(dc, name, pSID, ref cbSID, DomainName, ref cbDomainName, out use);
                if (solved)
                    break;

                error = Marshal.GetLastWin32Error();

                switch (error)
                {
                    // 122 is the Win32 insufficient-buffer code: buffers are sized from the counts
                    // the failed call reported, and the loop calls again with them.
                    case 122:
                        DomainName = new System.Text.StringBuilder(cbDomainName);
                        // Unmanaged memory; every exit below releases it, either in an error
                        // branch or in the finally at the end.
                        pSID = Marshal.AllocHGlobal(cbSID);
                        break;

                    case 1332: //ERROR_NONE_MAPPED": No puede resolver ninguno d elos nombres indicados
                        Marshal.FreeHGlobal(pSID);

                        log.ErrorFormat("Can't solve the SID for {0}. {1}",
                            name, new Win32Exception(error).Message);

                        return null;

                    case 1722: // RPC Failure
                        if (conectionRetries < MAX_CONEXION_RETRIES)
                        {
                            Thread.Sleep(2500);
                            conectionRetries++;
                        }
                        else
                        {
                            Marshal.FreeHGlobal(pSID);
                            log.ErrorFormat("Can't solve the SID for {0}. {1}",
                                name, new Win32Exception(error).Message);
                            return null;
                        }
                        break;

                    default:
                        Marshal.FreeHGlobal(pSID);

                        log.ErrorFormat("Can't solve the SID for {0}. {1}",
                            name, new Win32Exception(error).Message);
                        return null;
                }

                // Only consecutive RPC failures count toward the retry limit; any other outcome
                // resets the counter.
                if (error != 1722)
                    conectionRetries = 0;
            }

            try
            {
                // There is an exception when the SID could be correct, and the API can resolve everything,
                // but the machine still can't solve de SID, even using a ad-hoc function.
                // For the moment, we are going to catch the exception and try to resolve using a ad-hoc function 
                // (instead of using the API) to check it. If we are not able to give a solution, we'll throw the
                // corresponding exception.
                try
                {
                    // If this throws, the raw SID is copied out and converted in managed code
                    // instead.
                    ConvertSidToStringSid(pSID, ref sSID);
                }
                catch (Exception e)
                {
                    log.ErrorFormat(
                        "Error trying to solve the SID for {0}. {1}. Retrying with a ad-hoc function",
                        name, Codice.CM.Common.Localization.GetCorrectExceptionMessage(e.Message));

                    // Copies exactly cbSID bytes, the length the lookup reported, so the managed
                    // converter sees the full SID including all sub-authorities.
                    byte[] adhoc = new byte[cbSID];
                    Marshal.Copy(pSID, adhoc, 0, cbSID);

                    sSID = SidConverter.ConvertToStringSid(adhoc);
                }

                // Group, well-known group and alias all count as groups.
                isGroup = IsGroupType(use);

                return sSID;
            }
            finally
            {
                Marshal.FreeHGlobal(pSID);
            }
        }

        /// <summary>
        /// Treats the group, well-known group and alias SID kinds as groups; every other kind,
        /// users included, is not one.
        /// </summary>
        static bool IsGroupType(SID_NAME_USE sidType)
        {
            return sidType == SID_NAME_USE.SidTypeGroup ||
                sidType == SID_NAME_USE.SidTypeWellKnownGroup ||
                sidType == SID_NAME_USE.SidTypeAlias;
        }

        /// <summary>
        /// Overload that drops the resolved domain name.
        /// </summary>
        public static string GetNameFromSID(string sid, string dc)
        {
            string domain;
            return GetNameFromSID(sid, dc, out domain);
        }

        /// <summary>
        /// Resolves a SID string to an account name on server dc. On any failure it returns the
        /// input sid unchanged rather than null, which is how WinSEIDInfo spots a failed lookup.
        /// domain is set only on success.
        /// </summary>
        public static string GetNameFromSID(string sid, string dc, out string domain)
        {
            domain = null;
            const int MAX_CONEXION_RETRIES = 25;
            // The sleep grows linearly, 0, 100, 200 … 2400 ms, so 25 retries wait about 30 seconds
            // in total.
            const int WAITING_FOR_NEXT_RETRY_FACTOR = 100;
            IntPtr pSid = IntPtr.Zero;

            int cbSID = 0;
            int cbDomainName = 0;

            SID_NAME_USE use;

            var domainName = new StringBuilder();
            int error = 0;
            var account = new StringBuilder();
            bool solved = false;

            try
            {
                // A throw here returns early, before any native SID exists, so there is nothing to
                // free.
                solved = ConvertStringSidToSid(sid, ref pSid);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error trying to retrieve a SID from {0}. {1}",
                    sid, Codice.CM.Common.Localization.GetCorrectExceptionMessage(e.Message));
                return sid;
            }

            try
            {
                if (!solved)
                {
                    error = Marshal.GetLastWin32Error();
                    log.ErrorFormat("Error {0}", new Win32Exception(error).Message);
                    return sid;
                }

                int conectionRetries = 0;
                do
                {
                    // cbSID here carries the account-name buffer length, the size the name
                    // StringBuilder is rebuilt with on error 122.
                    solved = LookupAccountSid(dc, pSid, account, ref cbSID, domainName, ref cbDomainName, out use);
                    // Read straight after the call so that no later call can overwrite the last
                    // error.
                    error = Marshal.GetLastWin32Error();

                    if (solved)
                        break;

                    switch (error)
                    {
                        case 122:
                            domainName = new StringBuilder(cbDomainName);
                            // Both buffers are rebuilt with the reported capacities before the
                            // next pass.
                            account = new StringBuilder(cbSID);
                            break;

                        case 1332: //ERROR_NONE_MAPPED": No puede resolver ninguno de los nombres indicados
                            return sid;

                        case 1722: // RPC Failure
                            if (conectionRetries < MAX_CONEXION_RETRIES)
                            {
                                Thread.Sleep(WAITING_FOR_NEXT_RETRY_FACTOR * conectionRetries);
                                conectionRetries++;
                            }
                            else
                            {
                                return sid;
                            }
                            break;

                        default:
                            return sid;
                    }

                    // The backoff restarts from zero whenever an error other than an RPC failure
                    // comes between RPC failures.
                    if (error != 1722)
                        conectionRetries = 0;

                } while (!solved);

                domain = domainName.ToString();
                return account.ToString();
            }
            finally
            {
                Marshal.FreeHGlobal(pSid);
            }
        }

        /// <summary>
        /// Declared as a class rather than a struct so that null can be passed to DsGetDcName as a
        /// null GUID pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GuidAsClass
        {
            public Guid DomainGuid;
        }

        /// <summary>
        /// Records read from netapi32 result buffers; field order and the Unicode charset must
        /// match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct GROUP_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string grpi1_name;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string grpi1_comment;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_USERS_INFO_0
        {
            public string groupname;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct GROUP_USER_INFO_0
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string grui0_name;
        }

        /// <summary>
        /// lgrmi1_sid is a raw pointer into the native buffer, not a copy, so it must be used
        /// before that buffer is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_MEMBERS_INFO_1
        {
            public IntPtr lgrmi1_sid;
            public SID_NAME_USE lgrmi1_sidusage;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lgrmi1_name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            public string usri0_name;
        }

        /// <summary>
        /// Mirrors the native domain-controller record field by field; only the forest, name,
        /// client site and address fields are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOMAIN_CONTROLLER_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainControllerName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainControllerAddress;
            public uint DomainControllerAddressType;
            public Guid DomainGuid;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DnsForestName;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DcSiteName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string ClientSiteName;
        }

        static readonly Codice.LogWrapper.ILog log = Codice.LogWrapper.LogManager.GetLogger(typeof(NetWorkAPI));

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        string mDomainController = null;

        /// <summary>
        /// Backing field for Get; stays null until the first call.
        /// </summary>
        static NetWorkAPI mInstance = null;
    }
}
