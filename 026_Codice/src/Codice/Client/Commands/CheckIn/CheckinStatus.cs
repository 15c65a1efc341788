/*
 * Holds a snapshot of a checkin's stage and upload progress; StatusString returns the enum member
 * name and is virtual so a subclass can localize it.
 */
namespace Codice.Client.Commands.CheckIn
{
    public class CheckinStatus
    {
        public CheckinStatus()
        { }

        EnumCheckinStatus mStatus;
        public long TotalSize;
        public long TransferredSize;
        public CurrentUploadBlock CurrentCheckinBlock;

        public virtual string StatusString
        {
            get { return mStatus.ToString(); }
        }

        public EnumCheckinStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }
    }
}
