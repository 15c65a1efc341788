/*
 * Collects the new file revisions of a changes tree and asks the server to remove their data from
 * one repository. GetUploadedFilesData walks the tree depth first, each parent before its
 * children. RemoveUploadedFiles turns that list into an array of revision ids and sends them in a
 * single RemoveFilesData call.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// Removes from the server the data uploaded for new revisions that were never committed.
    /// </summary>
    internal static class UploadedDataCleaner
    {
        internal class DataInfo
        {
            internal readonly long RevId;
            internal readonly long Size;

            internal DataInfo(long revId, long size)
            {
                RevId = revId;
                Size = size;
            }
        }

        /// <summary>
        /// The new revisions of the files of a changes tree, as its checkin data gives them.
        /// </summary>
        internal static List<DataInfo> GetUploadedFilesData(TreeChangedNode tree)
        {
            List<DataInfo> result = new List<DataInfo>();

            if (tree != null)
                AddUploadedFilesData(tree, result);

            return result;
        }

        internal static void RemoveUploadedFiles(RepositoryInfo repInfo, List<DataInfo> files)
        {
            // An empty list makes no server call.
            if (files.Count == 0)
                return;

            long[] revIds = new long[files.Count];
            for (int i = 0; i < files.Count; i++)
                revIds[i] = files[i].RevId;

            CmConnection.Get().GetItemHandler(repInfo.Server).RemoveFilesData(
                repInfo.Id, new LongArray(revIds));
        }

        static void AddUploadedFilesData(TreeChangedNode node, List<DataInfo> result)
        {
            CheckinItemData data = node.CheckinData;

            // A node counts only when it has checkin data, a new id other than -1 and a type that
            // is not a directory. For example, a changed directory with NewId 42 is skipped, but
            // its file children are still visited.
            if (data != null && data.NewId != -1 && data.Type != EnumRevisionType.enDirectory)
                result.Add(new DataInfo(data.NewId, data.Size));

            for (int i = 0; i < node.ChildrenCount; i++)
                AddUploadedFilesData(node.GetChildAt(i), result);
        }
    }
}
