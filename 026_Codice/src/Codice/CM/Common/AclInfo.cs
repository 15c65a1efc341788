/*
 * Serializable ACL record: id, creator object, entries and nested AclInfo inheritance records.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class AclInfo
    {
        public long AclId;
        public ObjectInfo CreatorObject;
        public AclEntry[] Entries;
        public AclInfo[] Inheritance;
        public bool bSecuredObjectIsCreator;
    }
}
