using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Object stored in a repository: its id there, the repository, comment, GUID and the UTC
    /// time it was made.
    /// </summary>
    [Serializable]
    public class RepObjectInfo : ObjectInfo
    {
        public long Id = Constants.NullId;
        public RepId RepId = RepId.Invalid;
        public string Comment;
        public Guid GUID = Guid.Empty;
        public DateTime UtcTimeStamp;

        public DateTime LocalTimeStamp
        {
            get { return UtcTimeStamp.ToLocalTime(); }
        }
    }
}
