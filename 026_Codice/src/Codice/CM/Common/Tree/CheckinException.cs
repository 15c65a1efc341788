using System;

namespace Codice.CM.Common.Tree
{
    /// <summary>
    /// Some path checks, (like xlink checks) cannot be managed by the checkin process itself
    /// so an extra step is needed to remove any problematic items from the input before
    /// sending it to the server
    /// </summary>
    [Serializable]
    public class CheckinException
    {
        /// <summary>
        /// Pairs an item id with the error that excludes it from a checkin.
        /// </summary>
        public CheckinException(object itemId, CmException ex)
        {
            ItemId = itemId;
            Exception = ex;
        }

        public object ItemId;
        public CmException Exception;
    }
}
