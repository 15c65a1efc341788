/*
 * Persists, per workspace repository spec, a list of remote repository specs for annotating, as
 * tab-separated lines in annotate.conf in the user config folder. Add appends a pair unless it is
 * already stored for that workspace. GetStoredServers reads back the remote specs for one
 * workspace. IsChanged reports whether anything was appended since the last GetStoredServers call.
 * Reads and appends share mLock.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static class AnnotateOnServerDataStore
    {
        public static void Add(string repToStore, string wkRepSpec)
        {
            List<string> servers = DoGetStoredServers(wkRepSpec);

            // The duplicate check is per workspace, so the same remote spec can be stored once for
            // each of many workspaces.
            if (servers.Contains(repToStore))
                return;

            string line = GetLineToStore(repToStore, wkRepSpec);

            Append(line);
        }

        public static List<string> GetStoredServers(string wkRepSpec)
        {
            // Reset before reading, so any later Append marks the store as changed again.
            mIsChanged = false;

            return DoGetStoredServers(wkRepSpec);
        }

        public static bool IsChanged()
        {
            return mIsChanged;
        }

        internal static List<string> DoGetStoredServers(string wkRepSpec)
        {
            string confPath = UserConfigFolder.GetConfigFile(ANNOTATE_ON_FILE);

            // A missing file is treated as an empty store, not an error.
            if (!File.Exists(confPath))
                return new List<string>();

            lock (mLock)
            {
                using (FileStream st = new FileStream(
                           confPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return Read(st, wkRepSpec);
                }
            }
        }

        internal static void Append(string line)
        {
            string savePath = UserConfigFolder.GetConfigFile(ANNOTATE_ON_FILE);

            lock (mLock)
            {
                // The true argument opens in append mode and creates the file if it is absent.
                using (StreamWriter sw = new StreamWriter(savePath, true))
                {
                    sw.WriteLine(line);
                }
            }

            mIsChanged = true;
        }

        static List<string> Read(Stream st, string wkRepSpec)
        {
            List<string> servers = new List<string>();

            using (StreamReader sr = new StreamReader(st))
            {
                string confEntry;
                while ((confEntry = sr.ReadLine()) != null)
                {
                    // Blank lines and lines starting with "#" are skipped after trimming.
                    confEntry = confEntry.Trim();
                    if (string.IsNullOrEmpty(confEntry))
                        continue;

                    if (confEntry.StartsWith("#"))
                        continue;

                    AnnotateServer server = ParseLine(confEntry);
                    // Malformed lines and lines for other workspaces are skipped. The workspace
                    // match is exact and case-sensitive.
                    if (server == null || server.wkRepSpec != wkRepSpec)
                        continue;

                    servers.Add(server.remoteRepSpec);
                }
            }

            return servers;
        }

        static string GetLineToStore(string repToStore, string wkRepSpec)
        {
            // Example: wkRepSpec "wk" and repToStore "remote" give "wk\tremote".
            return string.Format(
                "{0}{1}{2}",
                wkRepSpec,
                SEPARATOR,
                repToStore);
        }

        static AnnotateServer ParseLine(string line)
        {
            string[] parts = line.Split(SEPARATOR);
            // Exactly one tab is required. "a\tb\tc" splits into three parts and is dropped.
            if (parts.Length != 2)
                return null;

            return new AnnotateServer()
            {
                wkRepSpec = parts[0],
                remoteRepSpec = parts[1]
            };
        }

        class AnnotateServer
        {
            internal string remoteRepSpec;
            internal string wkRepSpec;
        }

        const string ANNOTATE_ON_FILE = "annotate.conf";
        const char SEPARATOR = '\t';

        /// <summary>
        /// Starts true, so IsChanged reports a change before the first read.
        /// </summary>
        static bool mIsChanged = true;
        static object mLock = new object();
    }
}
