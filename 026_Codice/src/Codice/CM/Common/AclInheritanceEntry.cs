/*
 * Serializable holder for a single ACL id and nothing else.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class AclInheritanceEntry
    {
        public long AclId;
    }
}
