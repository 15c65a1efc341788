/*
 * Holds the progress of a checkin or shelve, shared between the code doing the work and the code
 * displaying it. Status and CurrentCheckinBlock are read and written under one private lock. The
 * transfer sizes are delegated to the UploadInfo created in the constructor, which upload code
 * reaches through the internal UploadInfo property. The two GetStatusString methods turn the
 * current status into localized text, one set of strings for checkin and one for shelve.
 */
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinProgress
    {
        /// <summary>
        /// The stages in their declared order; a new instance starts at Starting.
        /// </summary>
        public enum CheckinStatus
        {
            Starting,
            Uploading,
            Confirming,
            RestoringFilePermissions,
            Finished
        }

        public CheckinProgress()
        {
            mUploadInfo = new UploadInfo();
        }

        /// <summary>
        /// Reads and writes take mLock, so a reader on another thread always sees a whole value set
        /// by the writer.
        /// </summary>
        public CheckinStatus Status
        {
            get
            {
                lock (mLock)
                {
                    return mStatus;
                }
            }
            set
            {
                lock (mLock)
                {
                    mStatus = value;
                }
            }
        }

        /// <summary>
        /// Returns the field itself, so updates made through it are what SizeToUpload and
        /// UploadedSize report.
        /// </summary>
        internal UploadInfo UploadInfo
        {
            get
            {
                return mUploadInfo;
            }
        }

        /// <summary>
        /// Not guarded by mLock; the value is whatever UploadInfo reports at the moment of the
        /// call.
        /// </summary>
        public long SizeToUpload
        {
            get
            {
                return mUploadInfo.TotalSize;
            }
        }

        /// <summary>
        /// Computed on each read by UploadInfo.GetTransferredSize rather than stored here.
        /// </summary>
        public long UploadedSize
        {
            get
            {
                return mUploadInfo.GetTransferredSize();
            }
        }

        /// <summary>
        /// Guarded by the same lock as Status, so the two properties share one lock object.
        /// </summary>
        public CurrentUploadBlock CurrentCheckinBlock
        {
            get
            {
                lock (mLock)
                {
                    return mCurrentCheckinBlock;
                }
            }
            set
            {
                lock (mLock)
                {
                    mCurrentCheckinBlock = value;
                }
            }
        }

        public string GetStatusStringForCheckin()
        {
            // Each stage maps to its checkin string. A value outside the enum falls through to an
            // empty string.
            switch (mStatus)
            {
                case CheckinStatus.Starting:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusStarting);
                case CheckinStatus.Uploading:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusUploading);
                case CheckinStatus.Confirming:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusConfirming);
                case CheckinStatus.RestoringFilePermissions:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusRestoringpermissions);
                case CheckinStatus.Finished:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusFinished);
            }
            return string.Empty;
        }

        public string GetStatusStringForShelve()
        {
            // The same stage-to-text mapping as GetStatusStringForCheckin, using the shelve
            // strings.
            switch(mStatus)
            {
                case CheckinStatus.Starting:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveStatusStarting);
                case CheckinStatus.Uploading:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveStatusUploading);
                case CheckinStatus.Confirming:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveStatusConfirming);
                case CheckinStatus.RestoringFilePermissions:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveStatusRestoringPermissions);
                case CheckinStatus.Finished:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelveStatusFinished);
            }
            return string.Empty;
        }

        CheckinStatus mStatus = CheckinStatus.Starting;
        CurrentUploadBlock mCurrentCheckinBlock;
        UploadInfo mUploadInfo;
        /// <summary>
        /// The single lock object for mStatus and mCurrentCheckinBlock.
        /// </summary>
        object mLock = new object();
    }
}
