/*
 * Prunes a tree node's children, on case-insensitive file systems only, so that names which differ
 * only in case are not written to the same file on disk. RemoveFSUnsupportedChildren walks the
 * children and asks CheckSupportedByFS about each one. CheckSupportedByFS records kept names in a
 * dictionary that uses the path comparer. When the client config asks for it, each dropped
 * duplicate is also reported to the message manager and the update report. CheckTrailingDots
 * rejects, on Windows, a directory path that ends in a dot.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Utils;

using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.Update
{
    internal static class FSUnsupportedFilter
    {
        internal static void RemoveFSUnsupportedChildren(
            TreeNode node, string path, UpdateCommonData updData)
        {
            if (!PathHelper.IsCaseInsensitiveFs())
                return;

            if (!node.HasChildren)
                return;

            var namesInUse = new Dictionary<string, object>(PathHelper.GetPathComparer());
            bool bWantsError = ClientConfig.
                Get().GetClientConfigData().GetSameFileDifferentCaseError();

            // The loop runs from the last index down, so indexes not yet visited stay valid after
            // RemoveChildAt. Of two names equal under the comparer, the later child is kept. For
            // example, with "a.txt" at 0 and "A.TXT" at 1, index 1 is registered first and index 0
            // is removed.
            for (int i = node.ChildrenCount-1; i>=0; i--)
            {
                TreeNode child = node.GetChild(i);

                if (CheckSupportedByFS(namesInUse, child, path, updData, bWantsError))
                    continue;

                node.RemoveChildAt(i);
            }

            namesInUse = null;
        }

        internal static void CheckTrailingDots(string dirPath)
        {
            if (!PlatformIdentifier.IsWindows())
                return;

            // The last character is read directly, so an empty dirPath throws instead of
            // returning.
            if (dirPath[dirPath.Length - 1] != '.')
                return;

            throw new CmClientException("ERROR_UPDATE_TRAILING_DOTS");
        }

        static bool CheckSupportedByFS(
            Dictionary<string, object> namesInUse,
            TreeNode child, string directoryPath, UpdateCommonData updData, bool bWantsError)
        {
            // Only the key matters here; the stored value is never read, so the dictionary works
            // as a set keyed by the path comparer.
            if (!namesInUse.ContainsKey(child.Name))
            {
                namesInUse[child.Name] = 0;
                return true;
            }

            // With the error setting off, the duplicate is still dropped, just without any report.
            if (!bWantsError)
                return false;

            string childPath = Path.Combine(directoryPath, child.Name);

            CmClientException ex = new CmClientException(
                "INSENSITIVE_DUPLICATED_ITEM",
                childPath, Path.Combine(childPath, child.Name));

            updData.MessageManager.
                NotifyRawException(ex, childPath);

            updData.Report.AddErrorLine(BuildUpdateReport.ExceptionError(ex,
                childPath, child.RevInfo.Type != EnumRevisionType.enDirectory));

            return false;
        }
    }
}
