/*
 * Turns a security identity into a display name: empty for null, fixed names for the everybody and
 * owner identities, and otherwise the user name looked up on the given server.
 */
using System;
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Client.BaseCommands.Acl;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AclSeidName
    {
        public static string GetPrintableSeidName(string server, SEID seidKey)
        {
            if (seidKey == null)
                return string.Empty;

            if (seidKey.Equals(SEIDConsts.EVERYBODY_SEID))
            {
                return SEIDConsts.EVERYBODY_SEID_NAME;
            }

            if (seidKey.Equals(SEIDConsts.OWNER_SEID))
            {
                return SEIDConsts.OWNER_SEID_NAME;
            }

            string user;
            try
            {
                user = UserInfo.Get().GetNameFromSeidOnServer(server, seidKey);
            }
            catch
            {
                user = seidKey.Data;
            }

            return user;
        }
    }
}
