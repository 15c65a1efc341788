using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Comment to a certain review, with a timestamp that refers to a
    /// certain moment of the reviewed file.
    /// </summary>
    [System.Serializable()]
    public class CodeReviewCommentInfo : RepObjectInfo
    {
        /// <summary>
        /// Database id of the commented review.
        /// </summary>
        public long ReviewId;

        /// <summary>
        /// Reference to a parent comment if this is a reply
        /// </summary>
        public long ParentCommentId;

        /// <summary>
        /// Denotes what triggered a comment creation, could be a new or reply
        /// </summary>
        public CodeReviewCommentType Type;

        /// <summary>
        /// Database id of the revision which we want to comment. Or -1.
        /// </summary>
        public long RevisionId;

        /// <summary>
        /// Timestamp which refers to an instant of the reviewed content
        /// </summary>
        public string LocationSpec;

        /// <summary>
        /// The changeset id of this comment
        /// </summary>
        public long ChangesetId;

        /// <summary>
        /// Used to store the csetid of the latest changeset with information about this comment
        /// </summary>
        public long AppliedInChangesetId;
    } //CodeReviewCommentInfo
} //namespace Codice.CM.Common
