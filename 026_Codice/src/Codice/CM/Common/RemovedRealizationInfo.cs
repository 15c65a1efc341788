using System;
using Codice.CM.Common;

namespace Codice.CM.Common
{
	/// <summary>
    /// RemovedRealizationInfo describes items that have been removed from disk in a workingchangeset.
    /// </summary>
    [System.Serializable()]
	public class RemovedRealizationInfo : RepObjectInfo
	{
        /// <summary>
        /// I.e. dir item id
        /// </summary>
        public long ItemId;

        /// <summary>
        /// The dir revision this item was removed from
        /// </summary>
        public RevisionInfo DirRev;

        /// <summary>
        /// Location of the removed item
        /// </summary>
        public string CmPath;
	} //RemovedRealizationInfo
} //namespace Codice.CM.Common
