/*
 * Holds a user name and four text fields for allowed, denied, override-allowed and override-denied
 * permissions.
 */
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class UserPermissions
    {
        public string UserName;
        public string Allowed;
        public string Denied;
        public string OverrideAllowed;
        public string OverrideDenied;
    }
}
