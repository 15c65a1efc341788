/*
 * Formats readable text describing merge contributors. Each contributor block holds a header and
 * two tab-indented localized lines: one with path, revision spec, optional branch, owner and
 * timestamp, and one with the comment. A separate line describes a recursive merge. Every piece
 * ends with a blank line so pieces can be concatenated.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Codice.Client.BaseCommands.Merge
{
    internal class ExtraInfoBuilder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildExtraInfo(
            string header, SymbolicContributorInfo info)
        {
            StringBuilder extraInfo = new StringBuilder();

            extraInfo.Append(header);
            extraInfo.Append(Environment.NewLine);

            extraInfo.Append("\t");
            // A null or empty branch leaves the branch placeholder empty; otherwise it becomes the
            // branch with an @ prefix, so main becomes @main.
            string branchStr = string.Empty;
            if (!string.IsNullOrEmpty(info.Branch))
            {
                branchStr = "@" + info.Branch;
            }
            extraInfo.AppendFormat(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergeExtraInfoContributorLine),
                info.Path, info.GetRevisionChangesetSpec(),
                branchStr, info.Owner, info.TimeStamp.ToString());
            extraInfo.Append(Environment.NewLine);

            extraInfo.Append("\t");
            extraInfo.AppendFormat(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergeExtraInfoCommentsLine),
                info.Comment);
            extraInfo.Append(Environment.NewLine);
            extraInfo.Append(Environment.NewLine);

            return extraInfo.ToString();
        }

        internal static string BuildRecursiveMergeInfo(
            SymbolicContributorInfo srcSymbolicInfo,
            SymbolicContributorInfo dstSymbolicInfo,
            long virtualChangesetId)
        {
            // Fills the localized recursive-merge line with the source and destination revision
            // specs and the virtual changeset id. The two trailing newlines match the blank line
            // that ends each contributor block.
            return string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergeExtraInfoRecursiveMergeLine),
                srcSymbolicInfo.GetRevisionChangesetSpec(),
                dstSymbolicInfo.GetRevisionChangesetSpec(),
                virtualChangesetId) + Environment.NewLine + Environment.NewLine;
        }
    }
}
