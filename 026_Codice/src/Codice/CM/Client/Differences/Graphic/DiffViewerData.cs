/*
 * Carries what a diff viewer needs for both sides: the file, symbolic name, encoding, protection
 * and content of each side, plus the extension, starting position, edit path and flags. From
 * builds it out of a MergeToolInfo and leaves Content empty for the caller to fill. It makes the
 * right file editable unless that file's path begins with the system temp path.
 */
using Codice.CM.Common;

using CodiceApp.EventTracking;
using static CodiceApp.EventTracking.Plastic.TrackEvent;

namespace Codice.CM.Client.Differences.Graphic
{
    public class EntryData
    {
        public string File;
        public string SymbolicName;
        public System.Text.Encoding Encoding; 
        public int FsProtection;
        public bool IsPurged;
        public bool IsFirstRevision;
        public string Content;
    }

    public class DiffViewerData
    {
        public EntryData Left;
        public EntryData Right;
        public string Extension;

        public int InitialDifference = 0;
        public string Message;
        public string PathForEdition;

        /// <summary>
        /// Editing is allowed only when an edit path is set, and From leaves that path null for
        /// temp files.
        /// </summary>
        public bool IsEditable { get { return PathForEdition != null; } }

        public int InitialScrollPosition = 0;

        public bool DeleteLeftFile = false;
        public bool DeleteRightFile = false;

        public bool IsBinaryDiff = false;
        public bool IsTextModeOnlyDiff = false;

        public Func<EventCloudOrganizationInfo> GetCloudOrganization;

        /// <summary>
        /// Starts both sides as blank EntryData objects, so callers can fill their fields without
        /// creating them first.
        /// </summary>
        public DiffViewerData()
        {
            Left = new EntryData();
            Right = new EntryData();
        }

        public DiffViewerData(
            EntryData leftEntryInfo,
            EntryData rightEntryInfo)
        {
            Left = leftEntryInfo;
            Right = rightEntryInfo;
        }

        public static DiffViewerData From(
            Merge.MergeToolInfo mergetoolInfo)
        {
            return new DiffViewerData(
                BuildEntryData(mergetoolInfo.Left),
                BuildEntryData(mergetoolInfo.Right))
            {
                IsTextModeOnlyDiff = mergetoolInfo.IsTextModeOnlyDiff,

                DeleteLeftFile = mergetoolInfo.DeleteLeftFile,
                DeleteRightFile = mergetoolInfo.DeleteRightFile,

                PathForEdition = IsTmpFile(mergetoolInfo.Right.FileName) ? null : mergetoolInfo.Right.FileName,

                Extension = mergetoolInfo.GetFileExtension()
            };
        }

        /// <summary>
        /// IsPurged and IsFirstRevision are not set here and stay false.
        /// </summary>
        static EntryData BuildEntryData(
            Merge.MergeFileInfo mergeFileInfo)
        {
            return new EntryData{
                File = mergeFileInfo.FileName,
                SymbolicName = mergeFileInfo.SymbolicName,
                Content = string.Empty,
                Encoding = mergeFileInfo.Encoding,
                FsProtection = mergeFileInfo.FsProtection
            };
        }

        static bool IsTmpFile(string path)
        {
            // A path counts as temporary when its text begins with the path returned by
            // Path.GetTempPath.
            return path.StartsWith(System.IO.Path.GetTempPath());
        }
    }
}
