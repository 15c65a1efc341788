/*
 * Turns the result of a merge calculation into output for the user: a status line, the changesets
 * that contribute to the merge, and a list of conflicts, warnings and operations to apply, grouped
 * by kind. Output goes one of two ways. It can be printed as plain text, with a raw field array,
 * through the command notifier. When an XML output configuration is given, it is collected into a
 * single Merge report object instead, and that object is serialized once at the end.
 * PrintOperations first flattens the main merge result and the results of resolved writable xlinks
 * into a list of result/mount pairs. It then walks that list once per category, and each item's
 * paths are expanded through the mount it was paired with.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.BaseCommands.Merge.Xml;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using CmConnection = Codice.Client.Common.CmConnection;

using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Merge
{
    using Merge = Codice.Client.BaseCommands.Merge.Xml.Merge;

    /// <summary>
    /// The only instance state is the notifier and the revision spec resolver; every other input
    /// arrives as a method argument.
    /// </summary>
    internal class MergePrinter
    {
        /// <summary>
        /// Every plain-text line this printer emits goes to this notifier, together with its raw
        /// field array.
        /// </summary>
        internal MergePrinter(ICmdNotifier notifier)
        {
            mRevSpecResolver = new RevisionSpecResolver();
            mCmdNotifier = notifier;
        }

        /// <summary>
        /// Emits at most one status line, and a null result prints nothing. For AncestorCalculated,
        /// and for any status not listed in the switch, the no-merges line appears only when
        /// MergeConflictsAre.Empty reports the result as empty; otherwise the method returns
        /// without printing.
        /// </summary>
        internal void PrintStatus(MergeResult merges)
        {
            if (merges == null)
                return;

            switch (merges.ResultStatus)
            {
                // These three statuses share the raw code ALREADY_CONNECTED but reuse the
                // no-merges text. A reader of the raw fields can tell them apart from
                // NO_MERGES_DETECTED, while a person sees the same sentence.
                case MergeResultStatus.AlreadySubtracted:
                case MergeResultStatus.MergeNotNeeded:
                case MergeResultStatus.MergeNotNeededAlreadyConnected:
                    PrintStatus("ALREADY_CONNECTED",
                        BaseCommandsLocalization.
                        GetString(BaseCommandsLocalization.Name.CmdMsgMergeNomergesdetected));
                    break;
                case MergeResultStatus.NotConnected:
                    PrintStatus("NOT_CONNECTED",
                        BaseCommandsLocalization.
                        GetString(BaseCommandsLocalization.Name.CmdMsgMergeNotconnected));
                    break;
                case MergeResultStatus.InvalidInterval:
                    PrintStatus("INVALID_INTERVAL",
                        BaseCommandsLocalization.
                        GetString(BaseCommandsLocalization.Name.CmdMsgMergeInvalidinterval));
                    break;
                // When the ancestor was calculated and there is something to merge, the early
                // return leaves no status line at all.
                case MergeResultStatus.AncestorCalculated:
                    if (!MergeConflictsAre.Empty(merges))
                        return;
                    PrintStatus("NO_MERGES_DETECTED",
                        BaseCommandsLocalization.
                        GetString(BaseCommandsLocalization.Name.CmdMsgMergeNomergesdetected));
                    break;
                // Same rule as AncestorCalculated, so any status value without its own case
                // reports no merges only when the result is empty.
                default:
                    if (!MergeConflictsAre.Empty(merges))
                        return;

                     PrintStatus("NO_MERGES_DETECTED",
                            BaseCommandsLocalization.
                            GetString(BaseCommandsLocalization.Name.CmdMsgMergeNomergesdetected));
                     break;
            }
        }
        
        /// <summary>
        /// Reports every item of the merge, including items from resolved xlinked repositories. A
        /// non-null xmlConfig turns every report call from printing into adding to one Merge
        /// object. That object is serialized exactly once on each way out of the method, even when
        /// there is nothing to report, so XML mode always writes a document. With xmlConfig null
        /// nothing is serialized, and an empty merge prints nothing.
        /// </summary>
        internal void PrintOperations(
            MergeSource source,
            MergeResult merges,
            MountPointWithPath mount,
            XmlOutputConfig xmlConfig)
        {
            // Null here also acts as the plain-text switch: each per-item Report method tests
            // xmlMergeReport for null to choose between printing and adding to the report.
            Merge xmlMergeReport = xmlConfig != null ?
                new Merge() : null;

            List<ExtendedMergeResult> combinedMerges =
                new List<ExtendedMergeResult>();

            // Fills the list in pre-order. The list stays empty when merges or its ResultConflicts
            // is null.
            CombineMergeResults(merges, mount, combinedMerges);
  
            if (combinedMerges.Count == 0)
            {
                if (xmlConfig == null)
                    return;

                XmlOutputSerializer.Serialize(xmlConfig, xmlMergeReport);
                return;
            }

            // Each category runs over all combined results before the next category starts, so
            // output is grouped by kind across mounts. For example, with a root and one xlink, the
            // discarded-change warnings of both come before any directory conflict. Reordering
            // these loops changes the order of printed lines and XML entries.
            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.DiscardedChangedsWarnings)
                {
                    ReportDiscardedChangedWarning(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            // Computed once from the merge options. It is passed only to the directory conflict
            // reports, which hand it to DirectoryConflictMessages when they build the plain-text
            // explanation.
            bool bIsCherrypickMerge = MergeOptionsChecker.IsCherrypick(source.mergeOptions);

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                // Only unsolved directory conflicts are listed; ReportConflict picks the matching
                // printer from the conflict's runtime type.
                foreach (MergeConflict cftDir in result.Result.ResultConflicts.GetUnsolvedDirectoryConflicts())
                {
                    ReportConflict(cftDir, result.Mount, xmlMergeReport, bIsCherrypickMerge);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DeleteDeleteWarning delDel in result.Result.ResultConflicts.DeleteDeleteWarnings)
                {
                    ReportDeleteDeleteWarning(delDel, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.DiscardedDeletesWarnings)
                {
                    ReportDiscardedDeleteWarning(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffMoved diffMoved in result.Result.ResultConflicts.DiscardedMovesWarnings)
                {
                    ReportDiscardedMoveWarning(diffMoved, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                // Files changed only on the source side; in XML they are added to the Changed
                // list.
                foreach (FileConflict fileModifiedSrc in result.Result.ResultConflicts.FilesModifiedOnSource)
                {
                    ReportFileModifiedOnSource(fileModifiedSrc, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                // Permission changes to apply; in XML they are added to PermissionsChanged rather
                // than Changed.
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.FSProtectionsToApply)
                {
                    ReportFsOperationToApply(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.AddsToApply)
                {
                    ReportAddOperation(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.DeletesToApply)
                {
                    ReportDeleteOperation(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffMoved diffMoved in result.Result.ResultConflicts.MovesToApply)
                {
                    ReportMoveOperation(diffMoved, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                // Files changed on both sides, reported with their source, destination and base
                // revisions.
                foreach (FileConflict fileConflict in result.Result.ResultConflicts.FileConflicts)
                {
                    ReportFileConflict(fileConflict, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (DiffChanged diffChanged in result.Result.ResultConflicts.DiscardedFSProtectionsWarnings)
                {
                    ReportDiscardedFSProtectionWarning(diffChanged, result.Mount, xmlMergeReport);
                }
            }

            foreach (ExtendedMergeResult result in combinedMerges)
            {
                foreach (PathInConflictWarning pathInConflictWarning in result.Result.ResultConflicts.PathInConflicWarnings)
                {
                    ReportPathInConflictWarning(pathInConflictWarning, result.Mount, xmlMergeReport);
                }
            }

            // The plain-text path has already printed each line as it went, so only XML mode has
            // anything left to write.
            if (xmlConfig != null)
                XmlOutputSerializer.Serialize(xmlConfig, xmlMergeReport);
        }

        /// <summary>
        /// Static helper for callers outside the print flow. It builds the same multi-line
        /// directory conflict text that the plain-text reports print, or returns an empty string
        /// when DirectoryConflictMessages returns no user info for the conflict.
        /// </summary>
        internal static string GetConflictString(DirectoryConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetDirectoryConflictUserInfo(
                conflict, mount, bIsCherrypickMerge);

            if (conflictUserInfo == null)
                return String.Empty;

            return GetDirectoryConflictMessage(conflict, conflictUserInfo);
        }

        /// <summary>
        /// Prints one CONTRIBUTOR line each for the source and the destination changeset, then one
        /// BASE line per ancestor id. Both handlers come from the connection for the source
        /// repository's server and are shared by all lines. Source and destination are printed even
        /// when result is null, because only the ancestors depend on it. With two ancestor ids the
        /// output is SRC, DST, BASE, BASE.
        /// </summary>
        internal void PrintContributors(MergeSource source, MergeResult result)
        {
            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(source.repInfo.Server);

            IBranchHandler brHandler =
                CmConnection.Get().GetBranchHandler(source.repInfo.Server);

            PrintContributor(
                itemHandler, brHandler, source.repInfo,
                BaseCommandsLocalization.Name.SrcContributor, "SRC",
                source.srcCsetId);
            PrintContributor(
                itemHandler, brHandler, source.repInfo,
                BaseCommandsLocalization.Name.DstContributor, "DST",
                source.dstCsetId);

            if (result == null ||
                result.AncestorCsetIds == null)
                return;

            foreach(long changesetId in result.AncestorCsetIds)
            {
                PrintContributor(
                    itemHandler, brHandler, source.repInfo,
                    BaseCommandsLocalization.Name.AncestorContributor, "BASE",
                    changesetId);
            }
        }

        /// <summary>
        /// Status lines carry the raw fields STATUS, code and message, so the text appears both as
        /// the notifier message and as the last raw field.
        /// </summary>
        void PrintStatus(string status, string statusMsg)
        {
            mCmdNotifier.NotifyRawMessage(
                statusMsg, new object[] { "STATUS", status, statusMsg});
        }

        /// <summary>
        /// Appends merges paired with its mount, then recurses into each resolved writable xlink
        /// conflict with a mount built for that xlink. The results therefore nest in pre-order: a
        /// root with resolved xlinks A and B, where A has its own resolved xlink C, yields root, A,
        /// C, B. The null check below also ends a branch whose XlinkMergeResult or ResultConflicts
        /// is null, so that child adds nothing.
        /// </summary>
        static void CombineMergeResults(MergeResult merges, MountPointWithPath mount,
            List<ExtendedMergeResult> combinedResults)
        {
            if (merges == null || merges.ResultConflicts == null)
                return;

            //add always the current one
            ExtendedMergeResult result = new ExtendedMergeResult();
            result.Result = merges;
            result.Mount = mount;
            combinedResults.Add(result);

            //if the result is solved, then look for the xlink solved conflicts.
            //Otherwise the xlinks are merged with the source changeset without
            //being recalculated their merges

            foreach (ClientWritableXlinkConflict conflict in merges.ResultConflicts.WritableXlinkConflicts)
            {
                if (!conflict.IsResolved())
                    continue;

                // The child mount is built from the conflict and the parent mount, so each nesting
                // level expands its paths through its own mount.
                MountPointWithPath xlinkMount =
                    XlinkMountPointBuilder.BuildXlinkMountPointWithServerPath(conflict, mount);

                CombineMergeResults(conflict.XlinkMergeResult, xlinkMount, combinedResults);
            }
        }

        //Helper methods ------

        void PrintContributor(
            IItemHandler itemHandler, IBranchHandler brHandler,
            RepositoryInfo repInfo,
            BaseCommandsLocalization.Name msgKey, string contributor,
            long csetId)
        {
            // A null ChangesetInfo is tolerated: the spec and the branch both become empty
            // strings, while the raw fields still carry the requested csetId.
            ChangesetInfo csInfo =
                itemHandler.GetChangesetInfo(repInfo.Id, csetId);

            string changesetSpec = GetChangesetSpec(csInfo, repInfo);
            string changesetBranch = GetChangesetBranch(brHandler, csInfo);

            // The localized template receives the changeset spec as {0} and the branch name as
            // {1}.
            string msg = String.Format(
                BaseCommandsLocalization.GetString(msgKey),
                changesetSpec,
                changesetBranch);

            // Raw layout: CONTRIBUTOR, the role (SRC, DST or BASE), the numeric changeset id, the
            // spec, the branch.
            Print( msg,
                new object[] { 
                    "CONTRIBUTOR",
                    contributor,
                    csetId,
                    changesetSpec,
                    changesetBranch});
        }

        /// <summary>
        /// Builds a spec of the form cs:42@repo@server. The id comes from csInfo, and the
        /// repository name and server come from repInfo.
        /// </summary>
        string GetChangesetSpec(ChangesetInfo csInfo, RepositoryInfo repInfo)
        {
            if (csInfo == null)
                return String.Empty;

            return String.Format("cs:{0}@{1}@{2}",
                csInfo.ChangesetId.ToString(), repInfo.Name, repInfo.Server);
        }

        /// <summary>
        /// Looks up the branch with the repository id stored in the changeset info. A missing
        /// changeset or a missing branch gives an empty name.
        /// </summary>
        string GetChangesetBranch(IBranchHandler brHandler, ChangesetInfo csInfo)
        {
            if (csInfo == null)
                return String.Empty;

            BranchInfo branchInfo = brHandler.GetBranchInfo(
                csInfo.RepId, csInfo.BranchId);

            if (branchInfo == null)
                return String.Empty;

            return branchInfo.Name;
        }

        /// <summary>
        /// Dispatches on the runtime type of the conflict. Several types carry a flag that chooses
        /// between two mirrored reports, such as add/move versus move/add. A conflict whose type
        /// matches none of these checks produces neither a line nor an XML entry.
        /// </summary>
        void ReportConflict(MergeConflict conflict, MountPointWithPath mount,
            Merge xmlMergeReport, bool bIsCherrypickMerge)
        {
            if (conflict is CycleMoveConflict)
            {
                ReportCycleMoveConflict((CycleMoveConflict)conflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is DivergentMoveConflict)
            {
                ReportDivergentMoveConflict((DivergentMoveConflict)conflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            // Evil twins whose items were moved get their own report under MV_EVIL; the others are
            // reported as EVIL.
            if (conflict is EvilTwinConflict)
            {
                EvilTwinConflict evilConflict = (EvilTwinConflict)conflict;
                if (evilConflict.IsMovedEvilTwin)
                {
                    ReportMovedEvilTwinConflict(evilConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportEvilTwinConflict((EvilTwinConflict)conflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is AddMoveConflict)
            {
                AddMoveConflict addMoveConflict = (AddMoveConflict)conflict;
                if (addMoveConflict.IsAddMove)
                {
                    ReportAddMoveConflict(addMoveConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportMoveAddConflict(addMoveConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is ChangeDeleteConflict)
            {
                ChangeDeleteConflict changeDeleteConflict = (ChangeDeleteConflict)conflict;
                if (changeDeleteConflict.IsChangeDelete)
                {
                    ReportChangeDeleteConflict(changeDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportDeleteChangeConflict(changeDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is MoveDeleteConflict)
            {
                MoveDeleteConflict moveDeleteConflict = (MoveDeleteConflict)conflict;
                if (moveDeleteConflict.IsMoveDelete)
                {
                    ReportMoveDeleteConflict(moveDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                    return;
                }

                ReportDeleteMoveConflict(moveDeleteConflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is LoadedTwiceConflict)
            {
                ReportLoadedTwiceConflict((LoadedTwiceConflict) conflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }

            if (conflict is ReadonlyXlinkConflict)
            {
                ReportReadonlyXLinkConflict((ReadonlyXlinkConflict) conflict, mount, xmlMergeReport, bIsCherrypickMerge);
                return;
            }
        }

        /// <summary>
        /// Raw layout shared by the directory conflict reports: DIR_CONFLICT, code, title,
        /// explanation, source operation, destination operation, source item id, directory flag.
        /// After these come each side's operation tag followed by its full path, or two paths for a
        /// move. Here the destination side is the move, so Dst is cast to DiffMoved and gives both
        /// its old and new path.
        /// </summary>
        void ReportAddMoveConflict(AddMoveConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            // User info is built only for plain text. XML mode passes just the code, both sides
            // and the mount to ConflictedItem.Build.
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetAddMoveConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                DiffMoved diffMoved = (DiffMoved)conflict.Dst;

                //no xml, legacy output
                Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                "DIR_CONFLICT",
                "ADD_MV",
                conflictUserInfo.ConflictTitle,
                conflictUserInfo.ConflictExplanation,
                conflictUserInfo.SourceOperation,
                conflictUserInfo.DestinationOperation,
                conflict.GetSrcItemId(),
                conflict.Src.IsDirectory,
                "ADD", mount.GetFullCmPath(conflict.Src.Path),
                "MV", mount.GetFullCmPath(diffMoved.SrcPath),
                mount.GetFullCmPath(diffMoved.DstPath) });

                return;
            }

            // DirConflicts entries use the same code string as the plain-text raw field.
            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("ADD_MV", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Chosen when IsChangeDelete is true: the source changed and the destination deleted, so
        /// each side gives a single path, CHG then RM.
        /// </summary>
        void ReportChangeDeleteConflict(ChangeDeleteConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetChangeDeleteConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "CHG_RM",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "CHG", mount.GetFullCmPath(conflict.Src.Path),
                    "RM",  mount.GetFullCmPath(conflict.Dst.Path) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("CHG_RM", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Both sides are moves, so each side gives its source and destination path, four paths in
        /// all.
        /// </summary>
        void ReportCycleMoveConflict(CycleMoveConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetCycleMoveConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "CYCLE",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "MV", 
                    mount.GetFullCmPath(conflict.Src.SrcPath),
                    mount.GetFullCmPath(conflict.Src.DstPath),
                    "MV",
                    mount.GetFullCmPath(conflict.Dst.SrcPath),
                    mount.GetFullCmPath(conflict.Dst.DstPath) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("CYCLE", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Mirror of ReportChangeDeleteConflict, chosen when IsChangeDelete is false. The source
        /// deleted and the destination changed, so the tags are RM then CHG.
        /// </summary>
        void ReportDeleteChangeConflict(ChangeDeleteConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetDeleteChangeConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "RM_CHG",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "RM", 
                     mount.GetFullCmPath(conflict.Src.Path),
                    "CHG",
                     mount.GetFullCmPath(conflict.Dst.Path)});

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("RM_CHG", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Chosen when IsMoveDelete is false. The source deleted and the destination moved, so Dst
        /// is cast to DiffMoved for its two paths.
        /// </summary>
        void ReportDeleteMoveConflict(MoveDeleteConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetDeleteMoveConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                DiffMoved diffMoved = (DiffMoved)conflict.Dst;

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "RM_MV",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "RM",
                    mount.GetFullCmPath(conflict.Src.Path),
                    "MV",
                    mount.GetFullCmPath(diffMoved.SrcPath),
                    mount.GetFullCmPath(diffMoved.DstPath)});

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("RM_MV", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Same four-path layout as the cycle move, under the code DIV_MV.
        /// </summary>
        void ReportDivergentMoveConflict(DivergentMoveConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetDivergentMoveConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "DIV_MV",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "MV", mount.GetFullCmPath(conflict.Src.SrcPath),
                    mount.GetFullCmPath(conflict.Src.DstPath),
                    "MV", mount.GetFullCmPath(conflict.Dst.SrcPath),
                                mount.GetFullCmPath(conflict.Dst.DstPath) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("DIV_MV", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Both sides added an item; reported under EVIL with one ADD path per side.
        /// </summary>
        void ReportEvilTwinConflict(EvilTwinConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetEvilTwinConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "EVIL",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "ADD", mount.GetFullCmPath(conflict.Src.Path),
                    "ADD", mount.GetFullCmPath(conflict.Dst.Path)});

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("EVIL", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Same two-ADD layout as the evil twin, under the code TWICE.
        /// </summary>
        void ReportLoadedTwiceConflict(LoadedTwiceConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetLoadedTwiceConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                //no xml, legacy output
                Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "TWICE",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "ADD", mount.GetFullCmPath(conflict.Src.Path),
                    "ADD", mount.GetFullCmPath(conflict.Dst.Path)});

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("TWICE", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Mirror of ReportAddMoveConflict, chosen when IsAddMove is false. The source is the move,
        /// so Src is cast to DiffMoved, and the destination gives one ADD path.
        /// </summary>
        void ReportMoveAddConflict(AddMoveConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetMoveAddConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                DiffMoved diffMoved = (DiffMoved)conflict.Src;

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "MV_ADD",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "MV",
                    mount.GetFullCmPath(diffMoved.SrcPath),
                    mount.GetFullCmPath(diffMoved.DstPath),
                    "ADD",
                    mount.GetFullCmPath(conflict.Dst.Path)});

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("MV_ADD", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Source moved and destination deleted. Src is cast to DiffMoved, so the MV tag and its
        /// two paths come before the RM path.
        /// </summary>
        void ReportMoveDeleteConflict(MoveDeleteConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetMoveDeleteConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                DiffMoved diffMoved = (DiffMoved)conflict.Src;

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "MV_RM",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "MV",
                    mount.GetFullCmPath(diffMoved.SrcPath),
                    mount.GetFullCmPath(diffMoved.DstPath),
                    "RM",
                    mount.GetFullCmPath(conflict.Dst.Path) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("MV_RM", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Both sides are cast to DiffMoved, so this report relies on both sides being moves
        /// whenever IsMovedEvilTwin is true. Otherwise the explicit casts throw
        /// InvalidCastException.
        /// </summary>
        void ReportMovedEvilTwinConflict(EvilTwinConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetMovedEvilTwinConflictUserInfo(
                    conflict, mount, bIsCherrypickMerge);

                DiffMoved diffMoved1 = (DiffMoved)conflict.Src;
                DiffMoved diffMoved2 = (DiffMoved)conflict.Dst;

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "MV_EVIL",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "MV",
                    mount.GetFullCmPath(diffMoved1.SrcPath),
                    mount.GetFullCmPath(diffMoved1.DstPath),
                    "MV",
                    mount.GetFullCmPath(diffMoved2.SrcPath),
                    mount.GetFullCmPath(diffMoved2.DstPath) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("MV_EVIL", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// User info for an xlink conflict is built without the mount. Both sides are reported as
        /// CHG with their full paths.
        /// </summary>
        void ReportReadonlyXLinkConflict(ReadonlyXlinkConflict conflict, MountPointWithPath mount, Merge xmlMergeReport,
            bool bIsCherrypickMerge)
        {
            if (xmlMergeReport == null)
            {
                DirectoryConflictUserInfo conflictUserInfo = DirectoryConflictMessages.GetReadonlyXlinkConflictUserInfo(
                  conflict, bIsCherrypickMerge);

                //no xml, legacy output
                 Print(GetDirectoryConflictMessage(conflict, conflictUserInfo), new object[] { 
                    "DIR_CONFLICT",
                    "XLINK",
                    conflictUserInfo.ConflictTitle,
                    conflictUserInfo.ConflictExplanation,
                    conflictUserInfo.SourceOperation,
                    conflictUserInfo.DestinationOperation,
                    conflict.GetSrcItemId(),
                    conflict.SrcDiff.IsDirectory,
                    "CHG", mount.GetFullCmPath(conflict.Src.Path),
                    "CHG", mount.GetFullCmPath(conflict.Dst.Path) });

                return;
            }

            xmlMergeReport.DirConflicts.Add(ConflictedItem.Build("XLINK", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Reports a file changed only on the source. Raw fields are FILE_SRC, the full path, the
        /// base changeset or -1 when there is no base, the source changeset as a string or empty
        /// when revision info is missing, and the item id. In XML, an xlink entry records the
        /// repository spec the xlink resolves to instead of a revision.
        /// </summary>
        void ReportFileModifiedOnSource(FileConflict conflict, MountPointWithPath mount, Merge xmlMergeReport)
        {
            RevisionInfo revInfo = conflict.Src.RevInfo;
            string srcFullPath = mount.GetFullCmPath(conflict.Src.Path);

            if (xmlMergeReport == null)
            {
                Print(FileModifiedOnSourceConflictToString(conflict, mount), new object[] { 
                    "FILE_SRC",
                    srcFullPath,
                    conflict.Base == null ? -1 : conflict.Base.Changeset,
                    revInfo != null ? revInfo.Changeset.ToString() : String.Empty,
                    GetItemIdFromConflict(conflict)});
                return;
            }

            // An xlink change is recognised by its runtime type. Any other source change is stored
            // as a file entry tagged with the mount's server and its revision.
            DiffXlinkChanged diffXlinkChanged = conflict.Src as DiffXlinkChanged;

            if (diffXlinkChanged == null)
            {
                xmlMergeReport.Changed.Add(MergeItem.BuildForFile(srcFullPath, mount.RepSpec.Server, revInfo));
                return;
            }

            // Resolves the repository the xlink points to, using the mount's repository spec as
            // context.
            RepositorySpec validRepSpec = XlinkResolver.Get().GetValidRepositorySpec(
                diffXlinkChanged.Xlink, mount.RepSpec);

            xmlMergeReport.Changed.Add(MergeItem.BuildForXlink(srcFullPath, validRepSpec));
        }

        /// <summary>
        /// Reports a file changed on both sides. Raw fields are FILE_CONFLICT, the destination's
        /// full path, then the base, source and destination changesets with -1 for a missing side,
        /// then the item id.
        /// </summary>
        void ReportFileConflict(FileConflict conflict, MountPointWithPath mount, Merge xmlMergeReport)
        {
            if (xmlMergeReport == null)
            {
                Print(FileConflictToString(conflict, mount), new object[] { 
                    "FILE_CONFLICT",
                    mount.GetFullCmPath(conflict.Dst.Path),
                    conflict.Base == null ? -1 : conflict.Base.Changeset,
                    conflict.Src == null ? -1 : conflict.Src.RevInfo.Changeset,
                    conflict.Dst == null ? -1 : conflict.Dst.RevInfo.Changeset,
                    GetItemIdFromConflict(conflict)});
                return;
            }

            xmlMergeReport.FileConflicts.Add(ConflictedItem.Build("FILE_CONFLICT", conflict.Src, conflict.Dst, mount));
        }

        /// <summary>
        /// Returns the item id of the first side present, checking Src, then Dst, then Base, and -1
        /// when all three are null. The id is boxed as object so it can go straight into the raw
        /// field array. A conflict with only Base set yields Base.ItemId.
        /// </summary>
        object GetItemIdFromConflict(FileConflict conflict)
        {
            object item = -1;
            if (conflict.Src != null)
            {
                item = conflict.Src.ItemId;
                return item;
            }

            if (conflict.Dst != null)
            {
                item = conflict.Dst.ItemId;
                return item;
            }

            if (conflict.Base != null)
            {
                item = conflict.Base.ItemId;
                return item;
            }

            return item;
        }

        /// <summary>
        /// Both sides deleted the same item. XML reuses the two-path warning builder to hold the
        /// source and destination paths.
        /// </summary>
        void ReportDeleteDeleteWarning(DeleteDeleteWarning warning, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string srcFullPath = mount.GetFullCmPath(warning.SrcDelete.Path);
            string dstFullPath = mount.GetFullCmPath(warning.DstDelete.Path);

            if (xmlMergeReport == null)
            {
                 Print(DeleteDeleteWarningToString(warning), new object[] { 
                    "RM_RM_WARN",
                    srcFullPath,
                    dstFullPath});
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.BuildForMoved("RM_RM_WARN", srcFullPath, dstFullPath));
        }

        /// <summary>
        /// A path that received a new name to avoid a clash. The item's path and the new name are
        /// both expanded through the mount.
        /// </summary>
        void ReportPathInConflictWarning(PathInConflictWarning warning, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string path = mount.GetFullCmPath(warning.Diff.Path);
            string newName = mount.GetFullCmPath(warning.NewName);

            if (xmlMergeReport == null)
            {
                Print(PathInConflictWarningToString(warning), new object[] { 
                    "PATH_CONFLICT_WARN",
                    path,
                    newName
                    });
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.BuildForMoved("PATH_CONFLICT_WARN", path, newName));
        }

        /// <summary>
        /// Discarded operations share the raw code DIS_OP_WARN, with a second field naming the
        /// operation. The XML code joins the two, which gives DIS_OP_WARN_RM here.
        /// </summary>
        void ReportDiscardedDeleteWarning(DiffChanged deleted, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(deleted.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedDeleteWarningToString(deleted), new object[] { 
                    "DIS_OP_WARN",
                    "RM",
                    itemFullPath});
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.Build("DIS_OP_WARN_" + "RM", itemFullPath));
        }

        /// <summary>
        /// Same pattern as the discarded delete, with the operation CHG.
        /// </summary>
        void ReportDiscardedChangedWarning(DiffChanged changed, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(changed.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedChangedWarningToString(changed), new object[] { 
                    "DIS_OP_WARN",
                    "CHG",
                    itemFullPath});
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.Build("DIS_OP_WARN_" + "CHG", itemFullPath));
        }

        /// <summary>
        /// FSPROT variant of the discarded warnings; PrintOperations reports it after the file
        /// conflicts.
        /// </summary>
        void ReportDiscardedFSProtectionWarning(DiffChanged changed, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(changed.Path);

            if (xmlMergeReport == null)
            {
                Print(DiscardedFSProtectionWarningToString(changed), new object[] { 
                    "DIS_OP_WARN",
                    "FSPROT",
                    itemFullPath});
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.Build("DIS_OP_WARN_" + "FSPROT", itemFullPath));
        }

        /// <summary>
        /// The only discarded warning that carries two paths, the move's source and destination,
        /// which is why XML uses the two-path builder.
        /// </summary>
        void ReportDiscardedMoveWarning(DiffMoved moved, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string srcFullPath = mount.GetFullCmPath(moved.SrcPath);
            string dstFullPath = mount.GetFullCmPath(moved.DstPath);

            if (xmlMergeReport == null)
            {
                Print(DiscardedMoveWarningToString(moved), new object[] { 
                    "DIS_OP_WARN",
                    "MV",
                    srcFullPath,
                    dstFullPath});
                return;
            }

            xmlMergeReport.Warnings.Add(Warning.BuildForMoved("DIS_OP_WARN_" + "MV", srcFullPath, dstFullPath));
        }

        /// <summary>
        /// Applied permission changes use the raw code APPLY with FSPROT. In XML they go to
        /// PermissionsChanged with the revision of the change.
        /// </summary>
        void ReportFsOperationToApply(DiffChanged fsProtToApply, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(fsProtToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(FsOperationToString(fsProtToApply, mount), new object[] { 
                    "APPLY",
                    "FSPROT",
                    itemFullPath});
                return;
            }

            xmlMergeReport.PermissionsChanged.Add(
                MergeItem.BuildForFile(itemFullPath, mount.RepSpec.Server, fsProtToApply.RevInfo));
        }

        /// <summary>
        /// As with the source-modified report, XML stores an added xlink with its resolved
        /// repository spec and any other add as a file entry.
        /// </summary>
        void ReportAddOperation(DiffChanged addToApply, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(addToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(AddOperationToString(addToApply, mount), new object[] { 
                    "APPLY",
                    "ADD",
                    itemFullPath});
                return;
            }

            DiffXlinkChanged xlink = addToApply as DiffXlinkChanged;

            if (xlink == null)
            {
                xmlMergeReport.Added.Add(MergeItem.BuildForFile(itemFullPath, mount.RepSpec.Server, addToApply.RevInfo));
                return;
            }

            RepositorySpec validRepSpec = XlinkResolver.Get().GetValidRepositorySpec(xlink.Xlink, mount.RepSpec);
            xmlMergeReport.Added.Add(MergeItem.BuildForXlink(itemFullPath, validRepSpec));
        }

        /// <summary>
        /// Same file/xlink split as ReportAddOperation, written to the Deleted list.
        /// </summary>
        void ReportDeleteOperation(DiffChanged delToApply, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string itemFullPath = mount.GetFullCmPath(delToApply.Path);

            if (xmlMergeReport == null)
            {
                Print(DeleteOperationToString(delToApply, mount), new object[] { 
                    "APPLY",
                    "RM",
                    itemFullPath});
                return;
            }

            DiffXlinkChanged xlink = delToApply as DiffXlinkChanged;

            if (xlink == null)
            {
                xmlMergeReport.Deleted.Add(MergeItem.BuildForFile(itemFullPath, mount.RepSpec.Server, delToApply.RevInfo));
                return;
            }
 
            RepositorySpec validRepSpec = XlinkResolver.Get().GetValidRepositorySpec(xlink.Xlink, mount.RepSpec);
            xmlMergeReport.Deleted.Add(MergeItem.BuildForXlink(itemFullPath, validRepSpec));
        }

        /// <summary>
        /// In XML, a move stores the destination revision; the plain-text raw fields carry only the
        /// two full paths.
        /// </summary>
        void ReportMoveOperation(DiffMoved moveToApply, MountPointWithPath mount, Merge xmlMergeReport)
        {
            string srcFullPath = mount.GetFullCmPath(moveToApply.SrcPath);
            string dstFullPath = mount.GetFullCmPath(moveToApply.DstPath);

            if (xmlMergeReport == null)
            {
                Print(MoveOperationToString(moveToApply, mount), new object[] { 
                    "APPLY",
                    "MV",
                    srcFullPath,
                    dstFullPath});
                return;
            }

            xmlMergeReport.Moved.Add(new MovedMergeItem(
                srcFullPath,
                dstFullPath,
                mount.RepSpec.Server,
                moveToApply.DstRevInfo));
        }

        /// <summary>
        /// Callers pass an explicit object[], so C# hands that array over as rawFields as it is
        /// instead of wrapping it in a new params array.
        /// </summary>
        void Print(string message, params object[] rawFields)
        {
            mCmdNotifier.NotifyRawMessage(message, rawFields);
        }

        /// <summary>
        /// Fills the localized FileModifiedSource template with a single path#revision argument
        /// built from the mount-expanded source path.
        /// </summary>
        string FileModifiedOnSourceConflictToString(FileConflict conflict, MountPointWithPath mount)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FileModifiedSource),
                GetRevInfoString(conflict.Src.RevInfo, mount.GetFullCmPath(conflict.Src.Path)));
        }

        /// <summary>
        /// Template arguments: {0} the destination's full path, {1} the source spec, {2} the
        /// destination spec or empty, {3} the base spec or empty, {4} the localized
        /// merge-both-changes text.
        /// </summary>
        string FileConflictToString(FileConflict conflict, MountPointWithPath mount)
        {
            string srcSpec = mRevSpecResolver.GetRevisionSpec(conflict.Src.RevInfo);
            string dstSpec = conflict.Dst == null ? String.Empty :
                mRevSpecResolver.GetRevisionSpec(conflict.Dst.RevInfo);
            string baseSpec = conflict.Base == null ? String.Empty :
                mRevSpecResolver.GetRevisionSpec(conflict.Base);

            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MergeNeeded),
                new object[] { mount.GetFullCmPath(conflict.Dst.Path),
                    srcSpec, dstSpec, baseSpec,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MergeBothChanges)});
        }

        /// <summary>
        /// Casts both deletes to DiffChanged to read Path. The text uses those paths as stored,
        /// while the raw fields in ReportDeleteDeleteWarning use the mount-expanded paths. The
        /// layout matches GetDirectoryConflictMessage: a title line, then tab-indented Source and
        /// Destination lines.
        /// </summary>
        string DeleteDeleteWarningToString(DeleteDeleteWarning warning)
        {
            DiffChanged src = warning.SrcDelete as DiffChanged;
            DiffChanged dst = warning.DstDelete as DiffChanged;

            return String.Format("{0}: \n\t{1}: {2}\n\t{3}: {4}",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteDelete),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Source),
                String.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteDeleteConflictSourceOperation), src.Path),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Destination),
                String.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteDeleteConflictDestinationOperation), dst.Path));
        }

        /// <summary>
        /// Uses the stored old path and new name without the mount, unlike the raw fields of the
        /// same report.
        /// </summary>
        string PathInConflictWarningToString(PathInConflictWarning warning)
        {
            string oldPath = warning.Diff.Path;
            string newPath = warning.NewName;

            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.PathInConflictWarningMessage),
                oldPath, newPath);
        }

        /// <summary>
        /// The three single-path discarded warnings differ only in their localized template. Each
        /// one gets a single path#revision argument built from the stored path.
        /// </summary>
        string DiscardedDeleteWarningToString(DiffChanged deleted)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SourceDestinationDeleted),
                GetRevInfoString(deleted.RevInfo,deleted.Path));
        }

        string DiscardedChangedWarningToString(DiffChanged changed)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SourceDestinationChanged),
                GetRevInfoString(changed.RevInfo, changed.Path));
        }

        string DiscardedFSProtectionWarningToString(DiffChanged changed)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SourceDestinationChangedFsprotection),
                GetRevInfoString(changed.RevInfo, changed.Path));
        }

        /// <summary>
        /// The template gets three arguments: the path#revision of moved.Path, then the move's
        /// SrcPath and Path, none of them expanded through a mount.
        /// </summary>
        string DiscardedMoveWarningToString(DiffMoved moved)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.SourceDestinationMoved),
                GetRevInfoString(moved.RevInfo, moved.Path), moved.SrcPath, moved.Path);
        }

        /// <summary>
        /// The apply messages expand the path through the mount before appending the revision.
        /// </summary>
        string FsOperationToString(DiffChanged fsProtToApply, MountPointWithPath mount)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemFsprotToApply),
                GetRevInfoString(fsProtToApply.RevInfo, mount.GetFullCmPath(fsProtToApply.Path)));
        }

        string AddOperationToString(DiffChanged addToApply, MountPointWithPath mount)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemAddedSource),
                GetRevInfoString(addToApply.RevInfo, mount.GetFullCmPath(addToApply.Path)));
        }

        string DeleteOperationToString(DiffChanged delToApply, MountPointWithPath mount)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemDeletedSource),
                GetRevInfoString(delToApply.RevInfo, mount.GetFullCmPath(delToApply.Path)));
        }

        /// <summary>
        /// The text takes the destination from Path, while the raw fields of ReportMoveOperation
        /// take it from DstPath.
        /// </summary>
        string MoveOperationToString(DiffMoved moveToApply, MountPointWithPath mount)
        {
            return String.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ItemMovedSource),
                mount.GetFullCmPath(moveToApply.SrcPath),
                mount.GetFullCmPath(moveToApply.Path));
        }

        /// <summary>
        /// Joins path and revision spec with '#'. A path /src/a.cs becomes /src/a.cs# followed by
        /// whatever spec the resolver returns.
        /// </summary>
        string GetRevInfoString(RevisionInfo revInfo, string path)
        {
            return path + "#" + mRevSpecResolver.GetRevisionSpec(revInfo);
        }

        /// <summary>
        /// Builds the shared layout: the title and a colon, then one tab-indented line for Source
        /// and one for Destination, each with that side's operation text from the user info.
        /// </summary>
        static string GetDirectoryConflictMessage(
            DirectoryConflict conflict,
            DirectoryConflictUserInfo conflictUserInfo)
        {
            return String.Format("{0}: \n\t{1}: {2}\n\t{3}: {4}",
                    conflictUserInfo.ConflictTitle,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Source),
                    conflictUserInfo.SourceOperation,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Destination),
                    conflictUserInfo.DestinationOperation);
        }

        /// <summary>
        /// Pairs a merge result with the mount used to turn its paths into full paths, so results
        /// from xlinked repositories print with their own mount.
        /// </summary>
        class ExtendedMergeResult
        {
            internal MergeResult Result;
            internal MountPointWithPath Mount;
        }

        /// <summary>
        /// Turns revision info into the spec text used in plain-text messages; only the
        /// string-building methods read it.
        /// </summary>
        RevisionSpecResolver mRevSpecResolver;
        /// <summary>
        /// Receives every line this printer produces, both status lines and item reports.
        /// </summary>
        ICmdNotifier mCmdNotifier;
    }
}
