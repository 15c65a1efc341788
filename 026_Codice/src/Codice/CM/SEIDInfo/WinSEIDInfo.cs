/*
 * Windows implementation of the user and group identity lookups, where an ID is a SID string. Name
 * and SID lookups try the cached domain controller first and, if that fails, retry on the local
 * machine by passing a null server.
 */
using System;
using System.Security.Principal;
using System.Security.Cryptography;

namespace Codice.CM.SEIDInfo
{
    public class WinSEIDInfo : ISEIDInfo
    {
        /// <summary>
        /// Gets the current windows user name.
        /// </summary>
        public string GetLocalUserName() 
        {
            char[] cha = @"\".ToCharArray();
            string sFullName = WindowsIdentity.GetCurrent().Name.ToString();
            string[] words = sFullName.Split(cha);
            if (sFullName.IndexOfAny(cha) == -1)
            {
                return sFullName;
            }
            else
            {
                return words[1]; //devuelvo la parte de la derecha del nombre LOCALMACHINE\\Administrador
            }  
        }

        public string GetUserNameFromID(string userID)
        {
            string sDC = NetWorkAPI.Get().DomainController;
            string sUserName = NetWorkAPI.GetNameFromSID(userID, NetWorkAPI.Get().DomainController);
            // GetNameFromSID returns its input on failure, so a result equal to userID means the
            // domain lookup failed and the local one is tried.
            if(sDC != null && sUserName == userID)
                sUserName = NetWorkAPI.GetNameFromSID(userID, null);
            return sUserName;
        }

        public string GetLocalUserID()
        {
            return WindowsIdentity.GetCurrent().User.ToString();
        }

        public string GetUserIDFromName(string name)
        {
            string sDC = NetWorkAPI.Get().DomainController;
            string sSID = NetWorkAPI.GetSIDFromName(name, sDC);
            // GetSIDFromName returns null on failure; the local retry is skipped when no domain
            // controller exists, because the first call was already local.
            if (sSID == null && sDC != null)
                sSID = NetWorkAPI.GetSIDFromName(name, null);
            return sSID;
        }

        /// <summary>
        /// Groups share the account-name lookup, which resolves groups as well as users.
        /// </summary>
        public string GetGroupIDFromName(string name)
        {
            return GetUserIDFromName(name);
        }
    }
}
