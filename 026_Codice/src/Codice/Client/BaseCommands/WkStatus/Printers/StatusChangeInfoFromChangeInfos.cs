/*
 * Turns ChangeInfo entries into StatusChangeInfo rows for printing. GetList picks the moved or
 * plain builder per group, based on the group's allowed types. Each builder fills short and
 * verbose type names, a path chosen by PendingChangesPathToPrint, merge text from
 * GetChangeMergesInTextFormat, and the size. Plain rows also get dates, and moved rows get the old
 * path and similarity. The short type codes come from ordered flag checks, so the first matching
 * rule wins.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class StatusChangeInfoFromChangeInfos
    {
        internal static List<StatusChangeInfo> GetList(
            string wkPath,
            List<ChangeInfo> changes,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            List<StatusChangeInfo> statusChangeInfos = new List<StatusChangeInfo>();

            foreach (ChangeInfo change in changes)
            {
                StatusChangeInfo statusChangeInfo;

	            // The test uses the group's allowed types, not the change's own, so every change
	            // in a group gets the same builder.
	            if (ChangeTypesClassifier.IsInMovedCategory(groupAllowedTypes))
	                statusChangeInfo = GetOneForMoved(
	                    change, wkPath, printerParams, mergesSearcher, groupAllowedTypes);
	            else
	                statusChangeInfo = GetOne(
	                    change, wkPath, printerParams, mergesSearcher, groupAllowedTypes);

                statusChangeInfos.Add(statusChangeInfo);
            }

            return statusChangeInfos;
        }

        internal static StatusChangeInfo GetOne(
            ChangeInfo change,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = new StatusChangeInfo();

            statusChangeInfo.Type = GetShortChangeTypeName(change.ChangeTypes);
            statusChangeInfo.TypeVerbose = change.GetStatusStrFromChangedType(
                printerParams.CheckedForChanged);
            statusChangeInfo.Path = PendingChangesPathToPrint.Get(
                change.Path, wkPath, printerParams);
            statusChangeInfo.MergesInfo = GetChangeMergesInTextFormat.Get(
                change, mergesSearcher, groupAllowedTypes);

            // Merge text goes onto the verbose type so the table's status column shows it; the
            // legacy printer prints MergesInfo separately after the path.
            if (statusChangeInfo.MergesInfo != string.Empty)
                statusChangeInfo.TypeVerbose += statusChangeInfo.MergesInfo;

            statusChangeInfo.PrintableSize = ChangeInfoPrinter.GetSizeString(change);
            statusChangeInfo.Size = ChangeInfoPrinter.GetSize(change);

            statusChangeInfo.PrintableLastModified = ChangeInfoPrinter.GetLastModifiedString(change);
            statusChangeInfo.LastModified = ChangeInfoPrinter.GetLastWriteTime(change);

            statusChangeInfo.RevisionType = change.DataType;

            return statusChangeInfo;
        }

        /// <summary>
        /// Unlike GetOne, this builder puts the merge text at the end of PrintableMovedPath rather
        /// than onto TypeVerbose, and it sets no date fields.
        /// </summary>
        internal static StatusChangeInfo GetOneForMoved(
            ChangeInfo change,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = new StatusChangeInfo();

            statusChangeInfo.Type = GetShortChangeTypeNameForMoved(change.ChangeTypes);
            statusChangeInfo.TypeVerbose = change.GetStatusStrFromChangedType(
                printerParams.CheckedForChanged);

            statusChangeInfo.Path = PendingChangesPathToPrint.Get(
                change.Path, wkPath, printerParams);

            statusChangeInfo.OldPath = PendingChangesPathToPrint.Get(
                change.OldPath, wkPath, printerParams);

            statusChangeInfo.MergesInfo = GetChangeMergesInTextFormat.Get(
                change, mergesSeacher, groupAllowedTypes);

            // The result is the old path, an arrow and the new path, followed by any merge text,
            // for example "a.cs -> b.cs (x)".
            statusChangeInfo.PrintableMovedPath = GetMovedPathString(
                PendingChangesPathToPrint.Get(change.OldPath, wkPath, printerParams),
                statusChangeInfo.Path,
                statusChangeInfo.MergesInfo);

            statusChangeInfo.SimilarityPerUnit = change.SimilarityPerUnit;

            // This is an equality test, not a flag test: a change carrying LocallyMoved together
            // with any other flag keeps an empty Similarity string.
            if (change.ChangeTypes == ChangeTypes.LocallyMoved)
            {
                statusChangeInfo.Similarity = GetSimilarityString(
                    change.SimilarityPerUnit);
            }

            statusChangeInfo.PrintableSize = ChangeInfoPrinter.GetSizeString(change);
            statusChangeInfo.Size = ChangeInfoPrinter.GetSize(change);

            statusChangeInfo.RevisionType = change.DataType;

            return statusChangeInfo;
        }

        static string GetMovedPathString(
            string oldPath,
            string newPath,
            string mergeInfo)
        {
            return string.Format("{0} -> {1}{2}",
                oldPath,
                newPath,
                mergeInfo);
        }

        /// <summary>
        /// The 0% format scales by 100 and rounds to a whole percent, so 0.5 becomes "50%".
        /// </summary>
        static string GetSimilarityString(double similarityPerUnit)
        {
            return string.Format("{0:0%}", similarityPerUnit);
        }

        /// <summary>
        /// The checks run in a fixed priority, so the first match wins. Added together with Changed
        /// yields "AD", and Deleted together with Added yields "DE". A deletion gives "LD" when
        /// LocallyDeleted is set and "DE" otherwise. Anything that matches no rule prints "--".
        /// </summary>
        static string GetShortChangeTypeName(ChangeTypes types)
        {
            if (ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                return ChangeTypesOperator.AreAllSet(types, ChangeTypes.LocallyDeleted)
                    ? "LD" : "DE";
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Added))
                return "AD";

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Ignored))
                return "IG";

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Private))
                return "PR";

            if (ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.Changed | ChangeTypes.CheckedOut))
            {
                return GetShortModifiedTypeName(types);
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Replaced))
                return "RP";

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Copied))
                return "CP";

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.DirWithChanges))
                return "DC";

            return "--";
        }

        /// <summary>
        /// This is only reached when Changed or CheckedOut is set. CheckedOut alone gives "CO" with
        /// no suffixes. Changed alone gives "CH", plus "+CL" for Cloaked and then "+HC" for
        /// HiddenChanged, as in "CH+CL+HC". Both flags give "CO+CH", plus "+CL" if cloaked.
        /// </summary>
        static string GetShortModifiedTypeName(ChangeTypes types)
        {
            if (!ChangeTypesOperator.AreAllSet(types, ChangeTypes.Changed))
                return "CO";

            if (!ChangeTypesOperator.AreAllSet(types, ChangeTypes.CheckedOut))
                return AppendCloakedAndHiddenChangedStatus("CH", types);

            // Adding a char to a string concatenates it as text, so this is "CO+CH".
            return AppendCloakedStatus("CO" + '+' + "CH", types);
        }

        /// <summary>
        /// Only the moved flags matter here. LocallyMoved wins over Moved and gives "LM", and a
        /// change with neither flag prints "--".
        /// </summary>
        static string GetShortChangeTypeNameForMoved(ChangeTypes types)
        {
            if (!ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                return "--";
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.LocallyMoved))
                return "LM";

            return "MV";
        }

        static string AppendCloakedStatus(string baseStatus, ChangeTypes changeTypes)
        {
            if (!ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.Cloaked))
                return baseStatus;

            return baseStatus + '+' + "CL";
        }

        static string AppendCloakedAndHiddenChangedStatus(string baseStatus, ChangeTypes changeTypes)
        {
            baseStatus = AppendCloakedStatus(baseStatus, changeTypes);

            if (!ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.HiddenChanged))
                return baseStatus;

            return baseStatus + '+' + "HC";
        }
    }

    /// <summary>
    /// Full paths take precedence over workspace-root relative paths when both options are set; if
    /// neither is set, the path is made relative to the current location.
    /// </summary>
    internal static class PendingChangesPathToPrint
    {
        internal static string Get(
            string path,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams)
        {
            if (printerParams.HasToForcePrintFullPaths)
                return path;

            if (printerParams.HasToForcePrintWkRootRelativePaths)
                return WorkspacePath.GetWorkspaceRelativePath(wkPath, path);

            return WorkspacePath.GetWorkspaceRelativePathFromCurrentLocation(path);
        }
    }

    internal static class GetChangeMergesInTextFormat
    {
        /// <summary>
        /// A null searcher or no merges gives an empty string. Otherwise the entries are joined as
        /// " (a, b)", with a leading space so callers can append the result directly and compare it
        /// against string.Empty.
        /// </summary>
        internal static string Get (
            ChangeInfo change,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            if (mergesSeacher == null)
                return string.Empty;

            string[] mergesForType = mergesSeacher.GetChangeMergesInfoForTypes(
                change, groupAllowedTypes);

            if (mergesForType == null || mergesForType.Length == 0)
                return string.Empty;

            return " (" + string.Join(", ", mergesForType) + ")";
        }
    }
}
