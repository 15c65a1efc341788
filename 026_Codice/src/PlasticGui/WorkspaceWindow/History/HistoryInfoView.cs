/*
 * Produces the text of one cell in the history list for a given object and column. Columns are
 * recognised by comparing the column identifier with localized header strings. Comment, creator
 * and creation date apply to every object. The other columns go to an overload chosen by the
 * object's runtime type: a revision, a move or a removal. Any column or type not handled gives an
 * empty string.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;

using PlasticGui;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryInfoView
    {
        public static string GetColumnText(
            string wkClientPath,
            RepositorySpec repSpec,
            RepObjectInfo objectInfo,
            string columnIdentifier)
        {
            // The identifier has to be the localized column caption, because every comparison is
            // made against PlasticLocalization strings.
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
            {
                return (objectInfo.Comment == null) ? string.Empty :
                    CommentFormatter.GetFormattedComment(objectInfo.Comment);
            }
            else if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                // The owner value is resolved to a user name through the repository's server.
                return PlasticGui.Plastic.API.GetUserName(repSpec.Server, objectInfo.Owner);
            }
            else if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
            {
                string dateFormat = ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;

                // Builds the format string from the configured date format. For example,
                // "yyyy-MM-dd" gives "{0:yyyy-MM-dd}", where the doubled braces produce literal
                // braces.
                return String.Format(string.Format("{{0:{0}}}", dateFormat), objectInfo.LocalTimeStamp);
            }

            // The type checks run only after the shared columns, so a shared column never reaches
            // the overloads.
            if (objectInfo is HistoryRevision)
            {
                return GetColumnText(
                    repSpec,
                    (HistoryRevision)objectInfo,
                    columnIdentifier);
            }

            if (objectInfo is MoveRealizationInfo)
            {
                return GetColumnText(
                    wkClientPath,
                    (MoveRealizationInfo)objectInfo,
                    columnIdentifier);
            }

            if (objectInfo is RemovedRealizationInfo)
            {
                return GetColumnText(
                    wkClientPath,
                    (RemovedRealizationInfo)objectInfo,
                    columnIdentifier);
            }

            return String.Empty;
        }

        static string GetColumnText(
            RepositorySpec repSpec,
            HistoryRevision revision,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return revision.ChangeSet.ToString();
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                // The branch name comes from BranchInfoCache, which is looked up by the revision's
                // branch id.
                return BranchInfoCache.GetProtectedBranchName(
                    repSpec, revision.BranchId);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                return BaseServices.GetFileSizeStr(revision.Size);
            }

            return String.Empty;
        }

        static string GetColumnText(
            string wkClientPath,
            MoveRealizationInfo moveRealizationInfo,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return moveRealizationInfo.DstDirRev.ChangesetToString();
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                // For a move, the Branch column holds a description built from the source and
                // destination paths instead of a branch name.
                string srcClientPath = GetClientPath(
                    wkClientPath, moveRealizationInfo.SrcCmPath);

                string dstClientPath = GetClientPath(
                    wkClientPath, moveRealizationInfo.DstCmPath);

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.MovedHistoryDescription, srcClientPath, dstClientPath);
            }

            return String.Empty;
        }

        static string GetColumnText(
            string wkClientPath,
            RemovedRealizationInfo removedRealizationInfo,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return removedRealizationInfo.DirRev.ChangesetToString();
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                // For a removal, the Branch column holds a description built from the removed
                // item's path.
                string srcClientPath = GetClientPath(
                    wkClientPath, removedRealizationInfo.CmPath);

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.RemovedHistoryDescription, srcClientPath);
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps a repository path to a local path. For example, workspace "C:\wk" and "/src/a.cs"
        /// give "C:\wk\src\a.cs" on Windows. Substring(1) drops the first character, which is
        /// expected to be the leading slash.
        /// </summary>
        static string GetClientPath(string wkClientPath, string cmPath)
        {
            // A null or empty path gives an empty string.
            if (cmPath == null || cmPath == String.Empty)
                return String.Empty;

            // With no workspace path, the repository path is returned unchanged.
            if (wkClientPath == null)
                return cmPath;

            return Path.Combine(wkClientPath, cmPath.Replace('/', Path.DirectorySeparatorChar).Substring(1));
        }
    }
}
