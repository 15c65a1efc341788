using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Secured path information description.
    /// </summary>
    [System.Serializable()]
    public class SecuredPathInfo : RepObjectInfo
    {
        /// <summary>
        /// Secured path
        /// </summary>
        public string Path;

        /// <summary>
        /// The tag assigned to the path
        /// </summary>
        public string Tag;

        /// <summary>
        /// Id of the branches which the path and its processing rule are applied to
        /// </summary>
        public long[] BrIds;
    } //SecuredPathInfo

    /// <summary>
    /// A secured path along with the names of its branches
    /// </summary>
    [System.Serializable()]
    public class ExtendedSecuredPathInfo : SecuredPathInfo
    {
        /// <summary>
        /// Branch names associated with the path
        /// </summary>
        public string[] BrNames;
    }
} //namespace Codice.CM.Common
