/*
 * MessageManager turns update-operation events into output on an ICmdNotifier, with the form set
 * by UpdateFlags: machine-readable mode writes raw coded messages, silent mode suppresses text,
 * and otherwise localized sentences are written. When an XmlOutputConfig is given, added, changed,
 * deleted and moved items are also collected as UpdatedItem records, and FlushOutput serializes
 * them once at the end. Progress counters live in one shared UpdateOperationStatus, which is
 * changed under a lock and then pushed to the notifier. The status starts in calculating state;
 * NotifyCalculationEnd and NotifyUpdateFinished later flip its flags.
 */
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Update
{
    //This component accumulates UpdatedItems into a list

    //This component manages user output. It gets a CmdNotifier that gives
    //methods to send   message to the terminal or graphical user.
    internal class MessageManager
    {
        /// <summary>
        /// Loads the localized file and directory templates only when no usable custom format is
        /// given, so the two default strings stay null whenever a custom format is in use.
        /// </summary>
        internal MessageManager(
            ICmdNotifier notifier,
            string formatString,
            UpdateFlags updateFlags,
            XmlOutputConfig xmlConfig)
        {
            mNotifier = notifier;
            mUpdateFlags = updateFlags;
            mXmlConfig = xmlConfig;

            mStatus = new UpdateOperationStatus();
            mStatus.IsCalculating = true;

            mCustomFormatString = formatString;

            // The condition reduces to an empty-string test, so an empty custom format counts as
            // none and the localized defaults are used.
            if (mCustomFormatString != null &&
                string.IsNullOrEmpty(mCustomFormatString))
                mCustomFormatString = null;

            if (mCustomFormatString != null)
                return;

            mFileFormatString = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMsgCopiedFromRep);

            mDirFormatString = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMsgCreateDir);
        }

        internal void NotifyItemModifiedOnDisk(string path)
        {    
            if (mNotifier == null)
                return;

            // Machine-readable is tested before silent, so the raw "M" line is still written when
            // both flags are set.
            if (UpdateFlagsReader.IsMachineReadable(mUpdateFlags))
            {
                mNotifier.NotifyRawMessage(
                    string.Empty, MODIFIED, path);
                return;
            }

            if (UpdateFlagsReader.IsSilent(mUpdateFlags))
                return;

            string message = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMsgFileChangedInWk),
                path);

            mNotifier.NotifyMessage(message);
        }

        /// <summary>
        /// Only records the item for XML output; nothing is written to the notifier here.
        /// </summary>
        internal void NotifyXmlUpdatedItemIfNecessary(
            string itemFullPath,
            RevisionInfo revInfo,
            UpdatedItem.Type type)
        {
            if (mXmlConfig == null)
                return;

            mUpdatedItems.List.Add(
                new UpdatedItem(itemFullPath, revInfo, type));
        }

        internal void NotifyUpdatedItem(
            string code,
            RepositorySpec repSpec,
            string itemFullPath,
            RevisionInfo revInfo,
            bool bDirectory)
        {
            if (mNotifier == null)
                return;

            // In machine-readable mode the caller's code is passed through verbatim as the message
            // type, with the full path as the field.
            if (UpdateFlagsReader.IsMachineReadable(mUpdateFlags))
            {
                mNotifier.NotifyRawMessage(
                    string.Empty, code, itemFullPath);

                return;
            }

            // The start tick is read before the silent check, so a silent run returns without
            // updating the notify timer.
            int iStartTime = System.Environment.TickCount;

            if (UpdateFlagsReader.IsSilent(mUpdateFlags))
                return;

            // Picks the directory template for directories and the copied-file template otherwise;
            // both are ignored when a custom format is set.
            string defaultFormatString = bDirectory ?
                mDirFormatString : mFileFormatString;

            string message = FormatUpdatedItemMessage(
                repSpec,
                itemFullPath,
                revInfo,
                mCustomFormatString,
                defaultFormatString);

            mNotifier.NotifyMessage(message);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerNotifyUpdated, iStartTime);
        }

        internal void NotifyDeletedItem(
            string itemFullPath,
            RevisionInfo revInfo)
        {
            if (mNotifier == null)
                return;

            // A missing notifier returns before the XML step, so with no notifier a deletion is
            // not recorded even if XML output is configured.
            if (UpdateFlagsReader.IsMachineReadable(mUpdateFlags))
            {
                mNotifier.NotifyRawMessage(
                    string.Empty, DELETED, itemFullPath);

                return;
            }

            int iStartTime = System.Environment.TickCount;

            // Outside machine-readable mode no human text is written for deletions; the item only
            // goes into the XML list.
            if (mXmlConfig == null)
                return;

            mUpdatedItems.List.Add(
                new UpdatedItem(
                    itemFullPath,
                    revInfo,
                    UpdatedItem.Type.Deleted));

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerNotifyUpdated, iStartTime);
        }

        /// <summary>
        /// Writes nothing to the notifier in any mode, and records the item even when there is no
        /// notifier. The destination becomes Path and the origin becomes OldPath.
        /// </summary>
        internal void NotifyMovedItem(
            string originFullPath,
            string destinationFullPath,
            RevisionInfo revInfo)
        {
            if (mXmlConfig == null)
                return;

            int iStartTime = System.Environment.TickCount;

            mUpdatedItems.List.Add(
                new UpdatedItem(
                    destinationFullPath,
                    originFullPath,
                    revInfo,
                    UpdatedItem.Type.Moved));

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerNotifyUpdated, iStartTime);
        }

        internal void NotifyDownloadingBigFile(
            RepositorySpec repSpec, string itemFullPath, long size)
        {
            // Big-file and block progress lines appear only in plain interactive mode, never in
            // silent or machine-readable runs.
            if (mNotifier == null ||
                UpdateFlagsReader.IsSilent(mUpdateFlags) ||
                UpdateFlagsReader.IsMachineReadable(mUpdateFlags))
                return;

            mNotifier.NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressDownloadingBigFile),
                    itemFullPath, SizeConverter.ConvertToSizeString(size),
                    repSpec));
        }

        internal void NotifyDownloadingBlock(
            RepositorySpec repSpec, int filesCount, long blockSize)
        {
            if (mNotifier == null ||
                UpdateFlagsReader.IsSilent(mUpdateFlags) ||
                UpdateFlagsReader.IsMachineReadable(mUpdateFlags))
                return;

            mNotifier.NotifyMessage(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.UpdateProgressDownloadingBlock),
                    filesCount, SizeConverter.ConvertToSizeString(blockSize),
                    repSpec));
        }

        internal void NotifySameRevisionFile(string path)
        {
            if (mNotifier == null)
                return;

            string message = string.Format(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMsgFileDateNotChangedInWk),
                    path);

            // Sent through the raw error channel with key "SAME_REV" whatever the flags are, so
            // even silent runs report it.
            mNotifier.NotifyRawError(message, "SAME_REV", path);
        }

        internal void NotifyErrorUpdatedItem(
            string itemFullPath, string error)
        {
            if (mNotifier == null)
                return;

            // The raw form carries the key "UPD_FILE_ERROR" followed by the path and the error
            // text as separate fields.
            mNotifier.NotifyRawError(
                string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorUpdateProcessingItem),
                        itemFullPath, error),
                "UPD_FILE_ERROR", itemFullPath, error);
        }

        internal void NotifyRawException(System.Exception ex, string path)
        {
            NotifyException(ex, "ERROR", path);
        }

        internal void NotifyDuplicatedItemException(
            System.Exception ex, string path1, string path2)
        {
            NotifyException(
                ex, "DUP_ITEM_ERROR",  path1, path2);
        }

        /// <summary>
        /// Shared by the two exception wrappers. The notifier receives the message, the key, the
        /// rawFields array and the message again as a final argument.
        /// </summary>
        void NotifyException(
            System.Exception ex, string messageKey, params string[] rawFields)
        {
            if (mNotifier == null)
                return;

            string message = 
                Localization.GetCorrectExceptionMessage(ex.Message);

            // The stack trace is appended only when the client configuration asks for it, and it
            // then appears in both message arguments.
            if (ClientConfig.Get().DumpStackTrace())
                message += "  " + ex.StackTrace;

            mNotifier.NotifyRawError(message, 
                messageKey, rawFields, message);
        }

        /// <summary>
        /// Call once after all item notifications. Without an XML config the collected list is
        /// empty, and nothing is written.
        /// </summary>
        internal void FlushOutput()
        {
            if (mXmlConfig == null)
                return;

            XmlOutputSerializer.Serialize(mXmlConfig, mUpdatedItems);
        }

        /// <summary>
        /// Each call counts one file and adds its size to the total. For example, calls with 100
        /// and 50 give TotalFiles 2 and TotalSize 150.
        /// </summary>
        internal void AddSizeToDownload(long size)
        {
            lock (mStatusLock)
            {
                mStatus.TotalFiles++;
                mStatus.TotalSize += size;
            }

            // Display runs after the lock is released, so the lock covers only the counter update.
            DisplayObject(mStatus);
        }

        internal void AddDownloadedSize(long size)
        {
            lock (mStatusLock)
            {
                mStatus.UpdatedSize += size;
            }

            DisplayObject(mStatus);
        }

        internal void AddDownloadedFile()
        {
            lock (mStatusLock)
            {
                mStatus.UpdatedFiles += 1;
            }

            DisplayObject(mStatus);
        }

        /// <summary>
        /// Raises the file total without adding any size and without a display; the new total shows
        /// with the next status push.
        /// </summary>
        internal void AddMissingFilesToDownload(
            int numMissingFilesToDownload)
        {
            lock (mStatusLock)
            {
                mStatus.TotalFiles += numMissingFilesToDownload;
            }
        }

        internal void NotifyCalculationEnd()
        {
            lock (mStatusLock)
            {
                mStatus.IsCalculating = false;
            }

            DisplayObject(mStatus);
        }

        internal void NotifyUpdateFinished()
        {
            lock (mStatusLock)
            {
                mStatus.IsFinished = true;
            }

            DisplayObject(mStatus);
        }

        internal void ReportUpdatedItem(
            string code,
            string path,
            UpdateReport report)
        {
            // Writes lines only when the flags ask for a report. For example, code "U" and path
            // "/a.txt" add the line "<U:/a.txt>".
            if (!UpdateFlagsReader.GenUpdateReport(mUpdateFlags))
                return;

            report.AddUpdatedItemLine("<" + code + ":" + path + ">");
        }

        /// <summary>
        /// Status objects are still shown in machine-readable mode; only silent mode or a missing
        /// notifier hides them.
        /// </summary>
        void DisplayObject(UpdateOperationStatus status)
        {
            if (mNotifier == null ||
                UpdateFlagsReader.IsSilent(mUpdateFlags))
                return;

            mNotifier.DisplayObject(status);
        }

        static string FormatUpdatedItemMessage(
            RepositorySpec repSpec,
            string itemFullPath,
            RevisionInfo revInfo,
            string customFormatString,
            string defaultFormatString)
        {
            // A default template takes {0} as the path and {1} as the repository spec. A custom
            // one takes {0} path, {1} local timestamp, {2} owner name and {3} changeset, which is
            // -1 for checked-out revisions.
            if (customFormatString == null)
                return string.Format(
                    defaultFormatString, itemFullPath, repSpec);

            return string.Format(
                customFormatString,
                itemFullPath,
                revInfo.LocalTimeStamp,
                UpdatedItem.GetOwner(revInfo),
                UpdatedItem.GetChangeset(revInfo));
        }

        /// <summary>
        /// Single-letter codes used as the message-type field of raw output;
        /// NotifyItemModifiedOnDisk and NotifyDeletedItem emit MODIFIED and DELETED.
        /// </summary>
        public const string MODIFIED = "M";
        public const string UPDATED = "U";
        public const string CREATED = "C";
        public const string DELETED = "D";

        /// <summary>
        /// Shared progress state; every write to it happens inside mStatusLock.
        /// </summary>
        Codice.Client.Commands.UpdateOperationStatus mStatus;

        readonly object mStatusLock = new object();
        readonly ICmdNotifier mNotifier;
        readonly UpdateFlags mUpdateFlags;
        readonly XmlOutputConfig mXmlConfig;
        /// <summary>
        /// Filled only when mXmlConfig is not null, and handed to the serializer by FlushOutput.
        /// </summary>
        readonly UpdatedItems mUpdatedItems = new UpdatedItems();

        readonly string mCustomFormatString;
        readonly string mFileFormatString;
        readonly string mDirFormatString;
    }

    //The system adds elements to List and serializes to xml or outputs to std out.

    public class UpdatedItems
    {
        /// <summary>
        /// Public field, so XmlSerializer writes each entry as an element of the list.
        /// </summary>
        public List<UpdatedItem> List = new List<UpdatedItem>();
    }

    //Gets added to List above
    public class UpdatedItem
    {
        internal UpdatedItem() { }

        /// <summary>
        /// Resolves the owner to a user name through the default server, and formats the revision's
        /// local timestamp with the same serializer used for output.
        /// </summary>
        internal UpdatedItem(
            string path, RevisionInfo revInfo, Type changeType)
        {
            Path = path;

            User = GetOwner(revInfo);

            Changeset = GetChangeset(revInfo);

            XmlDate = XmlOutputSerializer.DateToString(
                revInfo.LocalTimeStamp);

            ChangeType = changeType;
        }

        internal UpdatedItem(
            string path,
            string oldPath,
            RevisionInfo revInfo,
            Type changeType)
            : this(path, revInfo, changeType)
        {
            OldPath = oldPath;
        }

        internal static string GetOwner(RevisionInfo revInfo)
        {
            return UserInfo.Get().GetNameFromSeidOnDefaultServer(revInfo.Owner);
        }

        internal static long GetChangeset(RevisionInfo revInfo)
        {
            // A checked-out revision has no committed changeset yet, so -1 stands in for it.
            return revInfo.CheckedOut ? -1 : revInfo.Changeset;
        }

        public enum Type
        {
            Added,
            Changed,
            Deleted,
            Moved
        }

        public string Path;
        public string User;
        public long Changeset;

        /// <summary>
        /// Serialized under the element name "Date" instead of the field name.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Date")]
        public string XmlDate;

        public string OldPath;

        /// <summary>
        /// XmlSerializer calls ShouldSerializeOldPath and omits the element when it returns false,
        /// so among records built here only moved items carry OldPath.
        /// </summary>
        public bool ShouldSerializeOldPath()
        {
            return !string.IsNullOrEmpty(OldPath);
        }

        /// <summary>
        /// XmlSerializer writes this enum by its member name, such as "Moved".
        /// </summary>
        public Type ChangeType;
    }
}
