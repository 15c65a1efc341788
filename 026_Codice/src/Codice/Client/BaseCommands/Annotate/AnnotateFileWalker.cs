/*
 * Assigns each line of the annotated file to the revision that introduced it. GetAnnotations makes
 * one AnnotateInfo per line of the first node and maps those lines to themselves, then walks
 * orderedNodes in order. ProcessFileRevision hands each node's lines that are unchanged against an
 * ancestor on to that ancestor's map, and claims the rest for the node. Contents are loaded once
 * per node through GetContent and cached in a dictionary shared by every call; downloaded files
 * are gathered in tempFiles and deleted at the end. A node is processed only once it has a map, so
 * the walk relies on the order of orderedNodes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Annotate
{
    /// <summary>
    /// Works out, for each line of a file, the revision that introduced it, by comparing each
    /// revision with its ancestors. orderedNodes starts with the revision being annotated (the
    /// local copy when there is one) and lists every node before its ancestors.
    /// </summary>
    internal static class AnnotateFileWalker
    {
        /// <summary>
        /// Passes a null decryptor to the full overload.
        /// </summary>
        internal static List<AnnotateInfo> GetAnnotations(
            IItemHandler itemHandler,
            IList orderedNodes,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding)
        {
            return GetAnnotations(itemHandler, orderedNodes, extension, localPath,
                repSpec, comparisonMethod, encoding, null);
        }

        internal static List<AnnotateInfo> GetAnnotations(
            IItemHandler itemHandler,
            IList orderedNodes,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding,
            IDataDecryptor decryptor)
        {
            List<AnnotateInfo> linesInfo = new List<AnnotateInfo>();
            // An empty node list gives an empty result without reading or downloading anything.
            if (orderedNodes.Count == 0)
                return linesInfo;

            // GetContent adds every downloaded file here; the finally block deletes them even when
            // a download or a diff throws.
            List<string> tempFiles = new List<string>();
            try
            {
                Dictionary<AnnotateNode, TextFile> contents = new Dictionary<AnnotateNode, TextFile>();
                Dictionary<AnnotateNode, int[]> lineMaps = new Dictionary<AnnotateNode, int[]>();

                // The IList is not generic, so nodes are cast; the first node is the only one
                // seeded with a map.
                AnnotateNode first = (AnnotateNode)orderedNodes[0];
                TextFile firstContent = GetContent(itemHandler, first, extension, localPath,
                    repSpec, comparisonMethod, encoding, decryptor, contents, tempFiles);

                // The map of a node gives, for each of its lines, the annotated line it became,
                // or -1.
                int[] firstMap = new int[firstContent.NumElements];
                for (int i = 0; i < firstMap.Length; i++)
                {
                    AnnotateInfo lineInfo = new AnnotateInfo();
                    lineInfo.Content = firstContent.GetString(i);
                    linesInfo.Add(lineInfo);
                    firstMap[i] = i;
                }
                lineMaps[first] = firstMap;

                // A node with no map was never reached from an earlier node, so no annotated line
                // can survive to it and it is skipped.
                foreach (AnnotateNode node in orderedNodes)
                {
                    int[] map;
                    if (!lineMaps.TryGetValue(node, out map))
                        continue;

                    ProcessFileRevision(itemHandler, node, map, extension, localPath,
                        repSpec, comparisonMethod, encoding, decryptor,
                        contents, lineMaps, linesInfo, tempFiles);
                }

                return linesInfo;
            }
            finally
            {
                BaseServices.DeleteTmpFiles(tempFiles);
            }
        }

        /// <summary>
        /// A line of the node that is unchanged against some ancestor is handed on to that
        /// ancestor; a line that is new against all of them was introduced by this node. A
        /// node without ancestors introduced every line still handed to it.
        /// </summary>
        static void ProcessFileRevision(
            IItemHandler itemHandler,
            AnnotateNode node,
            int[] map,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding,
            IDataDecryptor decryptor,
            Dictionary<AnnotateNode, TextFile> contents,
            Dictionary<AnnotateNode, int[]> lineMaps,
            List<AnnotateInfo> linesInfo,
            List<string> tempFiles)
        {
            // Marks the node's lines given to at least one ancestor; such a line is not attributed
            // to this node.
            bool[] bHandedOn = new bool[map.Length];

            if (node.Ancestors != null)
            {
                // This lookup cannot miss: a node only gets a map after GetContent has cached its
                // content, either as the first node or as an ancestor below.
                TextFile content = contents[node];

                foreach (AnnotateNode ancestor in node.Ancestors)
                {
                    TextFile ancestorContent = GetContent(itemHandler, ancestor, extension,
                        localPath, repSpec, comparisonMethod, encoding, decryptor,
                        contents, tempFiles);

                    int[] ancestorMap;
                    // The first node to reach this ancestor creates its map with every line
                    // unassigned.
                    if (!lineMaps.TryGetValue(ancestor, out ancestorMap))
                    {
                        ancestorMap = NewEmptyMap(ancestorContent.NumElements);
                        lineMaps[ancestor] = ancestorMap;
                    }

                    // The ancestor is the diff base and this node the compared file, so toAncestor
                    // is indexed by this node's lines.
                    int[] toAncestor = GetUnchangedLines(
                        FileDiff.CalculateTextDifferences(ancestorContent, content),
                        ancestorContent.NumElements, content.NumElements);

                    for (int i = 0; i < map.Length; i++)
                    {
                        if (map[i] == -1 || toAncestor[i] == -1)
                            continue;

                        bHandedOn[i] = true;
                        // When two descendants hand lines to the same ancestor line, the first one
                        // processed keeps it.
                        if (ancestorMap[toAncestor[i]] == -1)
                            ancestorMap[toAncestor[i]] = map[i];
                    }
                }
            }

            // A node with more than one ancestor is a merge destination, and lines it introduces
            // are flagged as such.
            bool bIsMergeDst = node.Ancestors != null && node.Ancestors.Count > 1;

            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] == -1 || bHandedOn[i])
                    continue;

                AnnotateInfo lineInfo = linesInfo[map[i]];
                // With several ancestors, one annotated line can reach more than one of them; the
                // first in orderedNodes to claim it keeps it.
                if (lineInfo.Rev != null)
                    continue;

                lineInfo.Rev = node.RevInfo;
                lineInfo.IsMergeDstRev = bIsMergeDst;
            }
        }

        /// <summary>
        /// Returns, for each compared line, the base line it is equal to, or -1 when the
        /// differences add or replace it. Lines outside the differences pair up in order; equal
        /// files have no differences (null).
        /// </summary>
        static int[] GetUnchangedLines(DiffCollection differences, int baseCount, int compareCount)
        {
            bool[] bBaseChanged = new bool[baseCount];
            bool[] bCompareChanged = new bool[compareCount];

            // Difference positions are one-based.
            foreach (ItemDiff diff in differences ?? new DiffCollection())
            {
                // A difference at one-based position 3 marks index 2. Positions outside the file
                // are ignored.
                int basePosition = diff.BasePosition - 1;
                int comparePosition = diff.ComparePosition - 1;

                // An Added difference has no base line and a Removed one has no compared line, so
                // each marks only the side it touches.
                if (diff.DiffType != DifferenceType.Added
                    && basePosition >= 0 && basePosition < baseCount)
                    bBaseChanged[basePosition] = true;

                if (diff.DiffType != DifferenceType.Removed
                    && comparePosition >= 0 && comparePosition < compareCount)
                    bCompareChanged[comparePosition] = true;
            }

            // Unchanged compared lines pair, in order, with the next unchanged base line. For
            // example, with base a,b,c and compare a,x,c, a change at position 2 marks index 1 on
            // both sides, giving 0,-1,2.
            int[] result = NewEmptyMap(compareCount);
            int baseLine = 0;
            for (int i = 0; i < compareCount; i++)
            {
                if (bCompareChanged[i])
                    continue;

                while (baseLine < baseCount && bBaseChanged[baseLine])
                    baseLine++;

                // Once the base lines run out, the remaining compared lines stay -1.
                if (baseLine == baseCount)
                    break;

                result[i] = baseLine++;
            }

            return result;
        }

        /// <summary>
        /// -1 means the line has no counterpart.
        /// </summary>
        static int[] NewEmptyMap(int size)
        {
            int[] result = new int[size];
            for (int i = 0; i < size; i++)
                result[i] = -1;
            return result;
        }

        /// <summary>
        /// The local node (id -1, checked out) is read from localPath; any other revision is
        /// downloaded once to a temporary file.
        /// </summary>
        static TextFile GetContent(
            IItemHandler itemHandler,
            AnnotateNode node,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding,
            IDataDecryptor decryptor,
            Dictionary<AnnotateNode, TextFile> contents,
            List<string> tempFiles)
        {
            TextFile result;
            // A node's content is read or downloaded only once, then reused by every later diff.
            if (contents.TryGetValue(node, out result))
                return result;

            string file = localPath;
            // The local copy is read in place only when a local path is given; otherwise its
            // revision is downloaded like any other node.
            if (!IsLocalNode(node) || string.IsNullOrEmpty(localPath))
            {
                // The temporary file takes the given extension and is recorded before the
                // download, so it is deleted even if the download fails.
                file = BaseServices.GetTmpFilePathWithExtension(extension);
                tempFiles.Add(file);

                FileDownloader downloader = new FileDownloader(true);
                downloader.Download(itemHandler, repSpec, node.RevInfo, file, decryptor);
                downloader.DownloadAll();
            }

            // The comparison method and encoding set here govern both the diffs and the line text
            // that GetString returns.
            result = new TextFile(file, comparisonMethod, encoding);
            contents[node] = result;
            return result;
        }

        static bool IsLocalNode(AnnotateNode node)
        {
            // Both conditions are needed: an id of -1 alone does not make a node the local copy.
            return node.RevInfo.Id == -1 && node.RevInfo.CheckedOut;
        }
    }
}
