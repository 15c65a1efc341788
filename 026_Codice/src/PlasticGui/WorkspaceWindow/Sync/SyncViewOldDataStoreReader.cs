/*
 * Reads sync views from a line-based text format. A "SyncView: " line opens each view, each
 * "Source repository: " line inside it starts a source, and each following "Target: " line adds a
 * target to that source; fields on every line are separated by tabs. IsOldFormat inspects only the
 * first line and rewinds the stream. ReadSyncViews splits the lines into one buffer per view, and
 * GetSyncViewFromBuffer turns each buffer into a view with its sources and targets. Any view,
 * source or target line with fewer than four tab-separated fields raises the data store's
 * corrupt-data exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Sync
{
    internal static class SyncViewOldDataStoreReader
    {
        /// <summary>
        /// The loop returns on its first pass, so a stream counts as this format only if its very
        /// first line starts with the view marker. An empty stream gives false.
        /// </summary>
        internal static bool IsOldFormat(StreamReader reader)
        {
            try
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(SYNC_VIEW_DEFINITION))
                        return true;

                    return false;
                }

                return false;
            }
            finally
            {
                // Whatever the result, the base stream is rewound and the reader's buffered text
                // is dropped, so the next ReadLine starts again at the first line. Without
                // DiscardBufferedData the reader would keep serving text it had already buffered.
                // Setting Position needs a seekable stream.
                reader.BaseStream.Position = 0;
                reader.DiscardBufferedData();
            }
        }

        /// <summary>
        /// Lines are collected until the next view marker. Each marker flushes the previous buffer
        /// into a view, and the flush after the loop handles the last view. At the first marker the
        /// buffer is empty, so nothing is added for it. An empty stream yields an empty list.
        /// </summary>
        internal static List<SyncView> ReadSyncViews(StreamReader reader)
        {
            List<SyncView> list = new List<SyncView>();

            ArrayList lines = new ArrayList();

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith(SYNC_VIEW_DEFINITION))
                {
                    AddSyncViewFromBuffer(lines, list);

                    lines.Clear();
                }

                // The marker line is added after Clear, so it becomes buffer[0] of the next view,
                // which GetSyncViewFromBuffer relies on.
                lines.Add(line);
            }

            AddSyncViewFromBuffer(lines, list);

            return list;
        }

        /// <summary>
        /// Adds nothing when the list is null or the buffer gives no view (a null or empty buffer,
        /// or an empty first line).
        /// </summary>
        static void AddSyncViewFromBuffer(ArrayList buffer, List<SyncView> viewsList)
        {
            if (viewsList == null)
                return;

            SyncView view = GetSyncViewFromBuffer(buffer);

            if (view == null)
                return;

            viewsList.Add(view);
        }

        /// <summary>
        /// Joins the two parts as name@server, or uses the name alone when the server is null or
        /// empty. For example, "code" and "host:8087" give "code@host:8087".
        /// </summary>
        static RepositorySpec GetRepostiorySpec(string repName, string repServer)
        {
            string repSpecAsString = string.IsNullOrEmpty(repServer) ?
                repName : repName + "@" + repServer;

            return mSpecGen.GenRepositorySpec(false, repSpecAsString);
        }

        static SyncView GetSyncViewFromBuffer(ArrayList buffer)
        {
            if (buffer == null || buffer.Count == 0)
                return null;

            // The first buffered line is the view line, because buffers are cut at view markers.
            SyncView view = GetSyncViewFromLine(buffer[0] as string);

            SyncReplicationSource currentSource = null;

            // Lines that match none of the three prefixes are ignored. Every target is attached to
            // the most recent source line, so a target that appears before any source is dropped.
            foreach (string line in buffer)
            {
                if (line.StartsWith(SYNC_VIEW_DEFINITION))
                    continue;

                if (line.StartsWith(SYNC_REPLICATION_SOURCE_DEFINITION))
                {
                    currentSource = GetReplicationSourceFromLine(
                        view, line);

                    if (currentSource != null)
                    {
                        view.ReplicationSources.Add(currentSource);
                    }
                }

                if (line.StartsWith(SYNC_REPLICATION_TARGET_DEFINITION))
                {
                    if (currentSource == null)
                        continue;

                    SyncReplicationTarget target =
                        GetReplicationTargetFromLine(currentSource, line);

                    // The target is added through the Targets list directly rather than through
                    // AddReplicationTarget.
                    if (target != null)
                        currentSource.Targets.Add(target);
                }
            }

            return view;
        }

        static SyncView GetSyncViewFromLine(string line)
        {
            if (line == null || line == string.Empty)
                return null;

            // parts[0] is the marker text itself. Four fields are required even though only
            // parts[1], the view name, is read.
            string[] parts = line.Split(SEPARATOR.ToCharArray());

            if (parts.Length < 4)
                throw SyncViewDataStore.BuildCorruptDataException();

            string syncViewName = parts[1];

            return new SyncView(syncViewName);
        }

        static SyncReplicationSource GetReplicationSourceFromLine(
            SyncView view, string line)
        {
            if (line == null || line == string.Empty)
                return null;

            string[] parts = line.Split(SEPARATOR.ToCharArray());

            if (parts.Length < 4)
                throw SyncViewDataStore.BuildCorruptDataException();

            // Source lines put the server before the name (parts[1], parts[2]). Target lines below
            // use the reverse order and a different position for the server.
            string sourceRepServer = parts[1];
            string sourceRepName = parts[2];

            return new SyncReplicationSource(view, GetRepostiorySpec(
                sourceRepName, sourceRepServer));
        }

        static SyncReplicationTarget GetReplicationTargetFromLine(
            SyncReplicationSource source, string line)
        {
            if (line == null || line == string.Empty)
                return null;

            string[] parts = line.Split(SEPARATOR.ToCharArray());

            if (parts.Length < 4)
                throw SyncViewDataStore.BuildCorruptDataException();

            // For example, "Target: \trepo\tx\tsrv" gives the name "repo" and the server "srv", so
            // the spec string is "repo@srv". parts[2] is not read.
            string targetRepName = parts[1];
            string targetRepServer = parts[3];

            return new SyncReplicationTarget(source, GetRepostiorySpec(
                targetRepName, targetRepServer));
        }

        /// <summary>
        /// One generator instance is shared by every parse.
        /// </summary>
        static SpecGenerator mSpecGen = new SpecGenerator();

        const string SEPARATOR = "\t";

        const string SYNC_VIEW_DEFINITION = "SyncView: ";
        const string SYNC_REPLICATION_SOURCE_DEFINITION = "Source repository: ";
        const string SYNC_REPLICATION_TARGET_DEFINITION = "Target: ";
    }
}
