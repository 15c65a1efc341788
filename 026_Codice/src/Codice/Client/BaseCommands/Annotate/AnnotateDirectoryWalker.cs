/*
 * Works out which revision each entry of one directory revision is credited to, by walking that
 * directory's revision graph. GetAnnotations takes the nodes already ordered, with the first node
 * being the revision whose entries are reported. It seeds one AnnotateInfo per child name and a
 * pending map from name to list index, then lets ProcessDirRevision settle entries by diffing each
 * node against its ancestors. Names still pending afterwards go to the root revision if its
 * listing holds them, then to terminal revisions in the order they were met. Every listing goes
 * through GetDirContent, which caches per revision id so that a revision shared by several nodes
 * is downloaded once.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.BaseCommands.Differences;

namespace Codice.Client.BaseCommands.Annotate
{
    internal static class AnnotateDirectoryWalker
    {
        /// <summary>
        /// Precondition: orderedNodes must hold at least one node, since index 0 is read without a
        /// check; that node's listing supplies the entry names, and an empty listing yields an
        /// empty result.
        /// </summary>
        internal static List<AnnotateInfo> GetAnnotations(
            IItemHandler itemHandler,
            List<AnnotateNode> orderedNodes,
            RepositoryInfo repInfo)
        {
            // Cache of children per revision id, filled only by GetDirContent and shared by every
            // step of this call.
            Dictionary<long, ChildItem[]> directoriesContent = new Dictionary<long, ChildItem[]>();
            List<RevisionInfo> terminalRevs = new List<RevisionInfo>();
            RevisionInfo rootRev = null;

            AnnotateNode currentDir = orderedNodes[0];
            ChildItem[] directory = GetDirContent(
                itemHandler, repInfo.Id, currentDir.RevInfo.Id, directoriesContent);

            // Names are the keys, so two children with the same name would make Add throw; a name
            // leaves this map once a revision is credited with it, so Count is the number of
            // entries still unresolved.
            Dictionary<string, int> pendingEntries = new Dictionary<string, int>(
                directory.Length);
            List<AnnotateInfo> entriesInfo = new List<AnnotateInfo>(directory.Length);
            for (int i = 0; i < directory.Length; i++)
            {
                AnnotateInfo entryInfo = new AnnotateInfo();
                entryInfo.Content = directory[i].Name;
                entriesInfo.Add(entryInfo);
                pendingEntries.Add(entryInfo.Content, i);
            }

            // Nodes are handled in the given order and the first revision to claim a name keeps
            // it, because a settled name is no longer pending for later nodes; nodes without
            // ancestors are only recorded here as root or terminal for the fallbacks below.
            foreach (AnnotateNode dirNode in orderedNodes)
            {
                ProcessDirRevision(
                    itemHandler,
                    dirNode,
                    directoriesContent,
                    repInfo.Id,
                    entriesInfo,
                    pendingEntries,
                    ref rootRev,
                    terminalRevs);
            }

            // Fallback for names no diff settled: the root revision, the one with parent id -1,
            // gets each leftover name found in its own listing.
            if (pendingEntries.Count > 0 && rootRev != null)
            {
                int num = StatTimer.GetTime();
                FillPendingEntries(
                    itemHandler,
                    rootRev,
                    repInfo.Id,
                    directoriesContent,
                    pendingEntries,
                    entriesInfo);
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerOriginalEntries, num);
            }

            // Terminal revisions are tried in discovery order and the loop stops once nothing is
            // pending; a name found in none of them gets no revision set here.
            if (pendingEntries.Count > 0)
            {
                int num = StatTimer.GetTime();
                foreach (RevisionInfo terminalRev in terminalRevs)
                {
                    FillPendingEntries(
                        itemHandler,
                        terminalRev,
                        repInfo.Id,
                        directoriesContent,
                        pendingEntries,
                        entriesInfo);
                    if (pendingEntries.Count == 0)
                        break;
                }
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerTerminalEntries, num);
            }

            // The indexes stored in pendingEntries are no longer valid after this sort, so it has
            // to come after all filling.
            entriesInfo.Sort(new DirectoriesEntriesComparer());

            return entriesInfo;
        }

        static void FillPendingEntries(
            IItemHandler itemHandler,
            RevisionInfo rev,
            RepId repId,
            Dictionary<long, ChildItem[]> directoriesContent,
            Dictionary<string, int> pendingEntries,
            List<AnnotateInfo> entriesInfo)
        {
            ChildItem[] directory = GetDirContent(
                itemHandler, repId, rev.Id, directoriesContent);

            // Keys are copied first because Remove inside the loop would otherwise change the
            // collection being enumerated and throw.
            List<string> keysList = new List<string>(pendingEntries.Keys);
            int entryIndex;
            foreach (string key in keysList)
            {
                // Linear scan of the listing for each pending name, using case-sensitive ordinal
                // string.Equals; the first match credits rev and drops the name.
                foreach (ChildItem child in directory)
                {
                    if (!child.Name.Equals(key))
                        continue;

                    if (pendingEntries.TryGetValue(key, out entryIndex))
                    {
                        entriesInfo[entryIndex].Rev = rev;
                        pendingEntries.Remove(key);
                        break;
                    }
                }
            }
        }

        static void ProcessDirRevision(
            IItemHandler itemHandler,
            AnnotateNode node,
            Dictionary<long, ChildItem[]> directoriesContent,
            RepId repId,
            List<AnnotateInfo> entriesInfo,
            Dictionary<string, int> pendingEntries,
            ref RevisionInfo root,
            List<RevisionInfo> terminalRevs)
        {
            // A node with a null or empty ancestor list has nothing to diff against: parent id -1
            // marks the root, anything else a terminal revision where the walked history stops;
            // only the last root seen is kept through the ref parameter.
            if (node.Ancestors == null
                || node.Ancestors.Count == 0)
            {
                if (node.RevInfo.ParentId == -1)
                    root = node.RevInfo;
                else
                    terminalRevs.Add(node.RevInfo);
                return;
            }

            Dictionary<string, int> newEntries = new Dictionary<string, int>();
            ChildItem[] dir = GetDirContent(
                itemHandler, repId, node.RevInfo.Id, directoriesContent);

            // More than one ancestor makes this a merge destination, and that flag is stored on
            // every entry this revision is credited with.
            bool isMergeDestRev = node.Ancestors.Count > 1;

            // newEntries counts, per pending name, how many ancestors this revision's listing
            // shows a change against for that name.
            foreach (AnnotateNode ancestor in node.Ancestors)
            {
                ChildItem[] predecessorDir = GetDirContent(
                    itemHandler, repId, ancestor.RevInfo.Id,
                    directoriesContent);
                int num = StatTimer.GetTime();
                List<ChildrenItemChange> changes =
                    DirectoryDiff.CalculateDirectoryChanges(predecessorDir, dir);
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerDifferences, num);

                num = StatTimer.GetTime();
                CalculateNewEntries(changes, newEntries, pendingEntries);
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerNewEntries, num);
            }

            //delete all entries what are created in that revision
            foreach (KeyValuePair<string, int> childEntry in newEntries)
            {
                // A name is credited only if it changed against every ancestor. Example: a merge
                // node with two ancestors where a.txt is new relative to one parent but shows no
                // change against the other gets count 1, not 2, so it stays pending for an older
                // node.
                if (childEntry.Value != node.Ancestors.Count)
                    continue;

                int index;
                if (pendingEntries.TryGetValue(childEntry.Key, out index))
                {
                    AnnotateInfo info = entriesInfo[index];
                    info.Rev = node.RevInfo;
                    info.IsMergeDstRev = isMergeDestRev;
                    pendingEntries.Remove(childEntry.Key);
                }
            }
        }

        static void CalculateNewEntries(
            List<ChildrenItemChange> diffs,
            Dictionary<string, int> newEntries,
            Dictionary<string, int> pendingEntries)
        {
            if (diffs == null)
                return;

            int value;
            foreach (ChildrenItemChange itemChange in diffs)
            {
                // Deletions and permission-only changes are skipped, so they never make a revision
                // the owner of a name.
                if (itemChange.Type == ChildrenItemChangeType.Deleted
                    || itemChange.Type == ChildrenItemChangeType.ModifiedFilePerm)
                    continue;

                //check whether the entry has been added in this revision
                //(file exists in the current revision, but not in the ancestor, e.g. Type=Created) 
                if (!pendingEntries.ContainsKey(itemChange.Name))
                    continue;

                // When a diff lists a name once, each ancestor adds at most one, so the count can
                // reach node.Ancestors.Count only if every ancestor's diff lists it.
                if (newEntries.TryGetValue(itemChange.Name, out value))
                    newEntries[itemChange.Name] = value + 1;
                else
                    newEntries.Add(itemChange.Name, 1);
            }
        }

        static ChildItem[] GetDirContent(
            IItemHandler itemHandler,
            RepId repId,
            long revId,
            Dictionary<long, ChildItem[]> directoriesContent)
        {
            ChildItem[] content;
            // A hit returns the stored array itself, so all nodes of the same revision share one
            // array.
            if (directoriesContent.TryGetValue(revId, out content))
                return content;

            int num = StatTimer.GetTime();
            content = itemHandler.GetRevisionChildren(repId, revId);
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerGetObjectData, num);
            // DownloadedDataSize grows by the number of children, not bytes, which is why the
            // directory stats label it as children.
            StatTimer.AddAmount(
                StatTimer.KnownAmounts.DownloadedDataSize, content.Length);

            directoriesContent.Add(revId, content);
            return content;
        }
    }
}
