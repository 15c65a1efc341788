using System;

namespace Codice.CM.Common.Tree
{
    /// <summary>
    /// This information is sent to the client after a checkin ends. The selector uses it
    /// to update the tree (itemids, flags...)
    /// </summary>
    [Serializable]
    public class CheckinItemData
    {
        /// <summary>
        /// Defaults of -1 and empty mark values the server has not filled in.
        /// </summary>
        public EnumRevisionType Type;
        public long NewId = -1;
        public string Hash = string.Empty;
        public Int64 Size = 0;
        public int ItemFSProtection = -1;
    }
}
