/*
 * Sends merge-conflict analytics events. The public and internal entry points build an extra-info
 * string and pass two lambdas to TrackEvent.Async: one looks up the cloud organization from the
 * repository spec and the other builds the event. File conflicts are classed as binary, semantic
 * or text. For merge resolutions, the text of a merge-info file is appended to the extra info, and
 * a file that can't be read is logged and left out.
 */
using System.IO;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    public static class TrackMergeEvent
    {
        public static void DirectoryConflict(
            RepositorySpec repSpec,
            DirectoryConflict conflict)
        {
            // Event building is deferred into a lambda, so GetType runs when the async tracker
            // asks for the event, not during this call.
            TrackEvent.Async(
                () => GetCloudOrganization.FromRepSpec(repSpec),
                () => GetDirectoryConflictEvent(conflict));
        }

        internal static void FileConflictMergeContributorsResolution(
            RepositorySpec repSpec,
            string path,
            EnumRevisionType fileType,
            string eventTrackingMergeInfoFile)
        {
            FileConflict(
                repSpec, path, fileType,
                GetCompleteMergeExtraInfo("resolution=merge", eventTrackingMergeInfoFile));
        }

        internal static void FileConflictKeepContributorResolution(
            RepositorySpec repSpec,
            string path,
            EnumRevisionType fileType,
            string resolution)
        {
            // A keep resolution such as "source" becomes "resolution=source" and never includes
            // merge-info file text.
            FileConflict(repSpec, path, fileType, string.Format("resolution={0}", resolution));
        }

        static void FileConflict(
            RepositorySpec repSpec,
            string path,
            EnumRevisionType fileType,
            string mergeExtraInfo)
        {
            TrackEvent.Async(
                () => GetCloudOrganization.FromRepSpec(repSpec),
                () => GetFileConflictEvent(path, fileType, mergeExtraInfo));
        }

        static EventWithExtraInfo GetDirectoryConflictEvent(
            DirectoryConflict conflict)
        {
            // An unrecognised conflict class gives "type=" with an empty value.
            string extraInfo = "type=" + GetType(conflict);

            return new EventWithExtraInfo(
                EventName.PlasticDirectoryConflict, extraInfo);
        }

        static EventWithExtraInfo GetFileConflictEvent(
            string path,
            EnumRevisionType fileType,
            string mergeExtraInfo)
        {
            string extension = Path.GetExtension(path);

            // For "src/a.cs" with "resolution=merge:tool=semantic" this gives
            // "extension=.cs:resolution=merge:tool=semantic"; a path with no extension gives
            // "extension=:...".
            string extraInfo = "extension=" + extension + ":" + mergeExtraInfo;
            EventName eventName = GetEventName(fileType, mergeExtraInfo);

            return new EventWithExtraInfo(eventName, extraInfo);
        }

        static EventName GetEventName(
            EnumRevisionType fileType,
            string mergeExtraInfo)
        {
            // Binary files are checked first, so a binary conflict is never reported as semantic,
            // whatever the extra info says.
            if (fileType == EnumRevisionType.enBinaryFile)
                return EventName.PlasticBinaryFileConflict;

            // This is a plain substring test on the whole extra-info text, including text read
            // from the merge-info file.
            if (mergeExtraInfo.Contains("tool=semantic"))
                return EventName.PlasticSemanticFileConflict;

            return EventName.PlasticTextFileConflict;
        }

        static string GetCompleteMergeExtraInfo(string resolution, string eventTrackingMergeInfoFile)
        {
            string mergeInfo = GetMergeInfo(eventTrackingMergeInfoFile);

            // An empty or unreadable merge-info file leaves the resolution on its own, with no
            // trailing colon.
            if (string.IsNullOrEmpty(mergeInfo))
                return resolution;

            return string.Format("{0}:{1}", resolution, mergeInfo);
        }

        static string GetMergeInfo(string eventTrackingMergeInfoFile)
        {
            try
            {
                return File.ReadAllText(eventTrackingMergeInfoFile);
            }
            catch (System.Exception ex)
            {
                // A read failure is logged as an error, with the stack trace at debug level, and
                // then falls through to an empty result, so tracking never throws because of the
                // file.
                mLog.ErrorFormat(
                    "Unable to read merge info from file '{0}': {1}",
                    eventTrackingMergeInfoFile, ex.Message);

                mLog.DebugFormat(
                    "Stack trace:{0}{1}",
                    System.Environment.NewLine, ex.StackTrace);
            }

            return string.Empty;
        }

        static string GetType(DirectoryConflict conflict)
        {
            // The first matching type wins, so if one conflict class derives from another, the
            // order of these checks decides the label.
            if (conflict is EvilTwinConflict)
                return "EvilTwin";

            if (conflict is AddMoveConflict)
                return "AddMove";

            if (conflict is WritableXlinkConflict)
                return "WritableXlink";

            if (conflict is ReadonlyXlinkConflict)
                return "ReadonlyXlink";

            if (conflict is DivergentMoveConflict)
                return "DivergentMove";

            if (conflict is CycleMoveConflict)
                return "CycleMove";

            if (conflict is ChangeDeleteConflict)
                return "ChangeDelete";

            if (conflict is LoadedTwiceConflict)
                return "LoadedTwice";

            if (conflict is MoveSourceDeleteConflict)
                return "MoveSourceDelete";

            if (conflict is MoveDeleteConflict)
                return "MoveDelete";

            return string.Empty;
        }

        static readonly ILog mLog = LogManager.GetLogger("TrackMergeEvent");
    }
}
