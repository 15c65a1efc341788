using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// Information about a review.
    /// </summary>
    [System.Serializable()]
    public class ReviewInfo : RepObjectInfo
    {
        /// <summary>
        /// Human-readable title string, like "Initial code review".
        /// </summary>
        public string Title;

        /// <summary>
        /// Database id of the user who we want to review this object.
        /// </summary>
        public long FIdAssignee;

        /// <summary>
        /// User who we want to review this object. Can also be a group of users.
        /// </summary>
        public SEID Assignee;

        /// <summary>
        /// Review status.
        /// </summary>
        public int StatusId;

        /// <summary>
        /// Database id of the reviewed item.
        /// </summary>
        public Int64 TargetId;

        /// <summary>
        /// What the reviewed item is.
        /// </summary>
        public ObjectType TargetType;

        /// <summary>
        /// Stored as raw ticks. Zero means the review has not been modified.
        /// </summary>
        private ulong mUtcModifiedTicks;
        /// <summary>
        /// Last modified timestamp in local time time zone (read only).
        /// </summary>
        public DateTime LocalModifiedTimeStamp
        {
            // Unmodified reviews give DateTime.MinValue instead of converting tick zero.
            get
            {
                if (mUtcModifiedTicks == 0)
                    return DateTime.MinValue;

                return (new DateTime((long)mUtcModifiedTicks)).ToLocalTime();
            }
        }

        /// <summary>
        /// Last modified timestamp in UTC time.
        /// </summary>
        public DateTime UtcModifiedTimeStamp
        {
            // Zero ticks give 0001-01-01 UTC here, unlike the local getter's MinValue.
            get { return new DateTime((long)mUtcModifiedTicks, DateTimeKind.Utc); }
            // Setting this stores the value's ticks whatever its Kind, so pass a UTC value.
            set { mUtcModifiedTicks = (ulong)value.Ticks; }
        }

        public ulong mDateClosed;
    } //ReviewInfo
} //namespace Codice.CM.Common
