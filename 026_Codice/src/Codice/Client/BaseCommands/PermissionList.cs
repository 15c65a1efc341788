using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The ACL rows of one user or group, as the XML output groups them.
    /// </summary>
    public class PermissionList
    {
        public string UserName;
        public List<PermissionEntry> Permissions = new List<PermissionEntry>();
    }
}
