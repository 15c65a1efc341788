namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// One row of an ACL listing: a permission of a user or group, allowed or denied, and the
    /// object it is inherited from.
    /// </summary>
    public class PermissionEntry
    {
        public PermissionEntry()
        {
        }

        public PermissionEntry(
            string user,
            string permission,
            bool bAllowed,
            bool bDenied,
            bool bInherited,
            string inheritedFrom)
        {
            User = user;
            Permission = permission;
            Allowed = bAllowed;
            Denied = bDenied;
            Inherited = bInherited;
            InheritedFrom = inheritedFrom;
        }

        public string User;
        public string Permission;
        public bool Allowed;
        public bool Denied;
        public bool Inherited;
        public string InheritedFrom;
    }
}
