/*
 * Serializable ACL entry pairing one SEID with its own new Permission.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class AclEntry
    {
        public SEID Seid;
        public Permission Perm = new Permission();
    }
}
