using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Comment to a certain review, with an optional timestamp to refer to a
    /// certain moment of the reviewed track.
    /// </summary>
    [System.Serializable()]
    public class ReviewCommentInfo : RepObjectInfo
    {
        /// <summary>
        /// Database id of the commented review.
        /// </summary>
        public long ReviewId;

        /// <summary>
        /// Database id of the revision which we want to comment. Or -1.
        /// </summary>
        public long RevisionId;

        /// <summary>
        /// Timestamp which refers to an instant of the reviewed content
        /// </summary>
        public string LocationSpec;
    } //ReviewCommentInfo
} //namespace Codice.CM.Common
