/*
 * Prints the revision history of one or more items, either as console text or as a collected XML
 * document. The mode is fixed at construction: with XML output configured, HistoryRevisionPrinter
 * builds a RevisionHistoriesDisplay tree; otherwise it writes lines through the console printer,
 * in long form or through a caller-supplied format string. Callers call PrintHeader for each item,
 * then PrintRevisionDisplay for each of its revisions, and FlushOutput at the end. In XML mode
 * PrintHeader must come first, because revisions are appended to the history it opened.
 * RevisionDisplay's static builders turn a history revision, a move or a removal into the flat
 * string record that both modes print.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class HistoryRevisionPrinter
    {
        internal HistoryRevisionPrinter(
            IConsolePrinter consolePrinter,
            bool isLongFormat,
            string format,
            XmlOutputConfig xmlOutputConfig)
        {
            mConsolePrinter = consolePrinter;
            mIsLongFormat = isLongFormat;
            mFormat = format;
            mXmlOutputConfig = xmlOutputConfig;

            // mXmlResults is created only in XML mode, so it stays null in text mode. Each later
            // use of it sits behind the same IsXmlOutput check on the same config.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
                mXmlResults = new RevisionHistoriesDisplay();
        }

        internal void PrintHeader(ICmdNotifier notifier, string itemName, bool bIsWorkspaceRevision)
        {
            // With no XML config and the short format, nothing is printed or collected for the
            // item. Short text output is then a bare list of revision lines with no per-item
            // heading.
            if (!mIsLongFormat && mXmlOutputConfig == null)
                return;

            string fullItemName = itemName;
            // Path.Combine prefixes the current directory to a relative name, for example
            // "src/a.cs" in "/ws" becomes "/ws/src/a.cs". An already rooted itemName comes back
            // unchanged.
            if (bIsWorkspaceRevision)
                fullItemName = System.IO.Path.Combine(CurrentDirectory.Get(), itemName);

            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                // Starts a new history entry, and later PrintRevisionDisplay calls append to it
                // through CurrentRevisionHistory.
                mXmlResults.Add(fullItemName);
            }
            else
            {
                // The header goes through the notifier that is passed in, not through
                // mConsolePrinter like the revision lines.
                notifier.NotifyMessage(String.Format(
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.RevisionHistoryOf),
                    fullItemName));

                notifier.NotifyMessage(SEPARATOR);
            }
        }

        internal void PrintRevisionDisplay(RevisionDisplay revisionDisplay)
        {
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                mXmlResults.CurrentRevisionHistory.Add(revisionDisplay);
                return;
            }

            // Long format takes precedence over mFormat, so the format string is ignored when long
            // output is requested.
            if (mIsLongFormat)
            {
                PrintLongFormat(revisionDisplay);
                return;
            }

            // The format receives 15 positional arguments: {0} timestamp, {1} changeset number,
            // {2} branch, {3} always empty, {4} comment, {5} owner, {6} object id, {7} repository,
            // {8} server, {9} repository spec, {10} data status, {11} item path, {12} item id,
            // {13} size and {14} hash. Reordering them changes the meaning of existing format
            // strings. For example, "{1} {2}" on a checked-out revision prints "CO" followed by
            // the branch.
            WriteLine(String.Format(
                mFormat,
                revisionDisplay.LocalTimeStamp,
                revisionDisplay.ChangesetNumber,
                revisionDisplay.Branch,
                string.Empty,
                revisionDisplay.Comment,
                revisionDisplay.Owner,
                revisionDisplay.ObjId, //obj number
                revisionDisplay.Repository,
                revisionDisplay.Server,
                revisionDisplay.RepositorySpec,
                revisionDisplay.DataStatus,
                revisionDisplay.ItemPathOrSpec,
                revisionDisplay.ItemId,
                revisionDisplay.Size,
                revisionDisplay.Hash));
        }

        /// <summary>
        /// In text mode this does nothing, because each line has already been written. In XML mode
        /// the whole tree is serialized in one go here, so it has to be the last call.
        /// </summary>
        internal void FlushOutput()
        {
            if (!XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
                return;

            XmlOutputSerializer.Serialize(mXmlOutputConfig, mXmlResults);
        }

        /// <summary>
        /// Writes one labelled line per field, then the separator. "{0:d} {0:HH:mm}" prints the
        /// timestamp as a short date followed by 24-hour time, and "{0,-77}" left-aligns the
        /// comment, padding it to at least 77 characters.
        /// </summary>
        internal void PrintLongFormat(RevisionDisplay revisionDisplay)
        {
            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RevisionSpec) + ": {0}", revisionDisplay.RevisionSpec));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.LocatedOnBranch) + ": {0}", revisionDisplay.Branch));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CreatedOn) + ": {0:d} {0:HH:mm}", revisionDisplay.LocalTimeStamp));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RevisionType) + ": {0}", revisionDisplay.RevisionType));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CsetNumber) + ": {0}", revisionDisplay.ChangesetNumber));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Owner) + ": {0}", revisionDisplay.Owner));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Repository) + ": {0}", revisionDisplay.Repository));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Server) + ": {0}", revisionDisplay.Server));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RepositorySpec) + ": {0}", revisionDisplay.RepositorySpec));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DataStatus) + ": {0}", revisionDisplay.DataStatus));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemId) + ": {0}", revisionDisplay.ItemId));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemPathOrSpec) + ": {0}", revisionDisplay.ItemPathOrSpec));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Size) + ": {0}", revisionDisplay.Size));

             WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Hash) + ": {0}", revisionDisplay.Hash));

            WriteLine(string.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Comment) + ": {0,-77}", revisionDisplay.Comment));

            WriteLine(string.Format(SEPARATOR));
        }

        /// <summary>
        /// When no console printer was given, revision lines are silently dropped, while headers
        /// still go to the notifier.
        /// </summary>
        void WriteLine(string msg)
        {
            if (mConsolePrinter == null)
                return;

            mConsolePrinter.WriteLine(msg);
        }

        /// <summary>
        /// The same separator ends the header and each long-format revision block.
        /// </summary>
        const string SEPARATOR = "--------------------------";

        readonly IConsolePrinter mConsolePrinter;
        readonly bool mIsLongFormat;
        readonly string mFormat;

        readonly XmlOutputConfig mXmlOutputConfig;
        /// <summary>
        /// This is null outside XML mode.
        /// </summary>
        readonly RevisionHistoriesDisplay mXmlResults;
    }

    /// <summary>
    /// The root of the XML output. XmlType renames the serialized type. RevisionHistories stays
    /// null until the first Add.
    /// </summary>
    [XmlType(TypeName = "RevisionHistoriesResult")]
    public class RevisionHistoriesDisplay
    {
        public List<RevisionHistoryDisplay> RevisionHistories;

        /// <summary>
        /// This member is internal, and so is its backing field, so XmlSerializer leaves both out
        /// of the output. It only tracks where PrintRevisionDisplay should append.
        /// </summary>
        internal RevisionHistoryDisplay CurrentRevisionHistory { get { return mCurrentRevisionHistory;} }

        /// <summary>
        /// Each call opens a new history even when itemPath repeats, so the same item printed twice
        /// yields two entries.
        /// </summary>
        internal void Add(string itemPath)
        {
            if (RevisionHistories == null)
                RevisionHistories = new List<RevisionHistoryDisplay>();

            mCurrentRevisionHistory = new RevisionHistoryDisplay();
            mCurrentRevisionHistory.ItemName = itemPath;
            RevisionHistories.Add(mCurrentRevisionHistory);
        }
        
        RevisionHistoryDisplay mCurrentRevisionHistory;
    }

    [XmlType(TypeName = "RevisionHistory")]
    public class RevisionHistoryDisplay
    {
        public string ItemName;
        public List<RevisionDisplay> Revisions = new List<RevisionDisplay>();

        internal void Add(RevisionDisplay revision)
        {
            // Revisions is initialized inline, so this check only matters if the public field has
            // been set to null.
            if (Revisions == null)
                Revisions = new List<RevisionDisplay>();

            Revisions.Add(revision);
        }
    }

    /// <summary>
    /// The public string fields form the serialized record. The internal fields LocalTimeStamp,
    /// ObjId and Changeset are not serialized.
    /// </summary>
    [XmlType(TypeName = "Revision")]
    public class RevisionDisplay
    {
        public string RevisionSpec;
        public string Branch;
        /// <summary>
        /// CreationDate is the string form used in XML, and text output formats LocalTimeStamp
        /// instead.
        /// </summary>
        public string CreationDate;
        public string RevisionType;
        public string ChangesetNumber;
        public string Owner;
        public string Comment;
        public string Repository;
        public string Server;
        public string RepositorySpec;
        public string DataStatus;
        public string ItemPathOrSpec;
        public string ItemId;
        public string Size;
        public string Hash;
        internal DateTime LocalTimeStamp;

        internal long ObjId;
        internal long Changeset;

        /// <summary>
        /// RevisionSpec takes the form "item#cs:N", for example itemName "/src/a.cs" and ChangeSet
        /// 42 give "/src/a.cs#cs:42".
        /// </summary>
        internal static RevisionDisplay GetRevisionDiplay(
            HistoryRevision historyRevision,
            RepositorySpec repSpec,
            string itemName,
            string itemId,
            string branch)
        {
            RevisionDisplay result = BuildRevisionDisplay(historyRevision, repSpec);

            result.RevisionSpec = string.Format("{0}#cs:{1}", itemName, historyRevision.ChangeSet);
            result.Branch = branch;
            result.RevisionType = StringItemType.GetItemType(historyRevision.Type);

            result.Changeset = historyRevision.ChangeSet;
            // A checked-out revision shows "CO" as its display number, while Changeset keeps the
            // numeric value.
            result.ChangesetNumber = historyRevision.InCheckOut ? "CO" : historyRevision.ChangeSet.ToString();

            result.DataStatus = DataStatusType.GetString(historyRevision.DataStatus);
            result.ItemPathOrSpec = itemName;
            result.ItemId = itemId;
            result.Size = historyRevision.Size.ToString();
            result.Hash = historyRevision.Hash;

            return result;
        }

        /// <summary>
        /// A move is shown as a pseudo-revision. The Branch column carries the localized source and
        /// destination description, and the changeset comes from the destination directory
        /// revision. RevisionType and DataStatus are empty, and item path, id, size and hash keep
        /// the defaults from BuildRevisionDisplay.
        /// </summary>
        internal static RevisionDisplay GetMovedRevisionDiplay(
            MoveRealizationInfo moveInfo,
            RepositorySpec repSpec,
            string itemName)
        {
            RevisionDisplay result = BuildRevisionDisplay(moveInfo, repSpec);

            result.RevisionSpec = string.Format("{0}#cs:{1}", itemName, moveInfo.DstDirRev.Changeset);
            result.Branch = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MovedHistDesc),
                moveInfo.SrcCmPath,
                moveInfo.DstCmPath);

            result.RevisionType = string.Empty;

            result.ChangesetNumber = moveInfo.DstDirRev.Changeset.ToString();
            result.Changeset = moveInfo.DstDirRev.Changeset;

            result.DataStatus = string.Empty;

            return result;
        }

        /// <summary>
        /// A removal is shown the same way. The changeset comes from the directory revision, and
        /// the localized description of the removed path goes in the Branch column.
        /// </summary>
        internal static RevisionDisplay GetRemovedRevisionDiplay(
            RemovedRealizationInfo removedInfo,
            RepositorySpec repSpec,
            string itemName)
        {
            RevisionDisplay result = BuildRevisionDisplay(removedInfo, repSpec);

            result.RevisionSpec = string.Format("{0}#cs:{1}", itemName, removedInfo.DirRev.Changeset);
            result.Branch = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.RemovedHistDesc), removedInfo.CmPath);

            result.RevisionType = string.Empty;

            result.ChangesetNumber = removedInfo.DirRev.Changeset.ToString();
            result.Changeset = removedInfo.DirRev.Changeset;

            result.DataStatus = string.Empty;

            return result;
        }

        /// <summary>
        /// Fills the fields shared by all three kinds of entry from the RepObjectInfo and
        /// repository spec. The owner is resolved to a name through the default server. Item path,
        /// id and hash default to empty and Size to "0"; GetRevisionDiplay overwrites these, and
        /// the move and removal builders keep them.
        /// </summary>
        static RevisionDisplay BuildRevisionDisplay(
            RepObjectInfo repObj, 
            RepositorySpec repSpec)
        {
            return new RevisionDisplay
            {
                CreationDate = XmlOutputSerializer.DateToString(repObj.LocalTimeStamp),
                Owner = UserInfo.Get().GetNameFromSeidOnDefaultServer(repObj.Owner),
                Comment = repObj.Comment,
                Repository = repSpec.Name,
                Server = repSpec.Server,
                RepositorySpec = repSpec.ToString(),

                LocalTimeStamp = repObj.LocalTimeStamp,
                ObjId = repObj.Id,
                ItemPathOrSpec = string.Empty,
                ItemId = string.Empty,
                Size = "0",
                Hash = string.Empty
            };
        }

        /// <summary>
        /// The localized labels are computed once, in static initializers.
        /// </summary>
        public class DataStatusType
        {
            public static string AVAILABLE =
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Available);
            public static string ARCHIVED =
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Archived);
            public static string PURGED =
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Purged);
            public static string UNKNOWN =
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgUnknown);

            public static string GetString(HistoryRevision.DataAvailability type)
            {
                switch (type)
                {
                    case HistoryRevision.DataAvailability.Available:
                        return AVAILABLE;
                    case HistoryRevision.DataAvailability.Archived:
                        return ARCHIVED;
                    case HistoryRevision.DataAvailability.Purged:
                        return PURGED;
                    // Any availability other than the three known ones, including values added
                    // later to the enum, prints as the unknown label.
                    default:
                        return UNKNOWN;
                }
            }
        }
    }
}
