using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Base of every object that has an owner and an ACL on the server.
    /// </summary>
    [Serializable]
    public class ObjectInfo
    {
        public SEID Owner;

        /// <summary>
        /// Database id of the owner; it must match the Owner field.
        /// </summary>
        public long FIdOwner = Constants.NullId;

        /// <summary>
        /// Database id of the ACL of this object.
        /// </summary>
        public long FIdAcl = Constants.NullId;
    }
}
