/*
 * Keeps the list of known workspaces in a tab-separated text file: two "//" header lines, one
 * workspace per line, then a trailing blank line. Each public method takes one shared static lock
 * and then calls a private Do* method, so threads in this process never read and rewrite the file
 * at the same time. Saving overwrites the whole file and makes up to five attempts. Setting or
 * removing a workspace's initial tree spec reads every line, rebuilds only the matching
 * workspace's line, and writes the whole file back with a fresh header. The nested Serialization
 * class owns the line format and the keywords that mark network and dynamic workspaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO; 
using System.Threading;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public static class AvailableWorkspacesDataStore
    {
        /// <summary>
        /// Stops at the first successful attempt; if all five attempts fail, it returns without
        /// raising, and only the logged warnings remain.
        /// </summary>
        internal static void SaveWorkspaces(
            string workspacesFile,
            IList workspaces)
        {
            int iter = 5;
            int countTries = 0;
            bool bSavedCorrectly = false;

            // Example: if the first attempt fails and the second succeeds, countTries is 2 and the
            // loop ends; five failures end it with countTries at 5.
            while (!bSavedCorrectly && countTries < iter)
            {
                bSavedCorrectly = TrySaveWorkspaces(
                    workspacesFile, workspaces);

                countTries++;
            }
        }

        /// <summary>
        /// Returns an empty list when the file does not exist; comment lines, blank lines and
        /// unparsable lines are left out of the result.
        /// </summary>
        public static List<WorkspaceInfo> GetWorkspaces(string workspacesFile)
        {
            lock (mWorkspacesFileLock)
            {
                return DoGetWorkspaces(workspacesFile);
            }
        }

        /// <summary>
        /// Returns the spec from the first line whose GUID equals wkId and which carries one;
        /// returns string.Empty when the file is missing or no line matches.
        /// </summary>
        public static string GetInitialTreeSpec(
            string workspacesFile, Guid wkId)
        {
            lock (mWorkspacesFileLock)
            {
                return DoGetInitialTreeSpec(workspacesFile, wkId);
            }
        }

        /// <summary>
        /// Does nothing when the file does not exist; if no line matches wkId, the file is still
        /// rewritten from the lines that parse.
        /// </summary>
        public static void SetInitialTreeSpec(
            string workspacesFile, Guid wkId, string initialTreeSpec)
        {
            lock (mWorkspacesFileLock)
            {
                DoSetInitialTreeSpec(workspacesFile, wkId, initialTreeSpec);
            }
        }

        public static void RemoveInitialTreeSpec(
            string workspacesFile, Guid wkId)
        {
            lock (mWorkspacesFileLock)
            {
                DoRemoveInitialTreeSpec(workspacesFile, wkId);
            }
        }

        /// <summary>
        /// Any exception counts as a failed attempt: it is logged, and the 100 ms pause happens
        /// while the lock is still held, so other callers wait through it.
        /// </summary>
        static bool TrySaveWorkspaces(
            string workspacesFile,
            IList workspaces)
        {
            lock (mWorkspacesFileLock)
            {
                try
                {
                    DoSaveWorkspaces(workspacesFile, workspaces);
                    return true;
                }
                catch
                {
                    mLog.WarnFormat(
                        "Error trying to save the workspaces: {0}",
                        workspacesFile);
                    Thread.Sleep(100);
                    return false;
                }
            }
        }

        static void DoSaveWorkspaces(
            string workspacesFile,
            IList workspaces)
        {
            // Passing false for append truncates the file, so each save replaces the file's full
            // contents.
            using (StreamWriter writer = new StreamWriter(workspacesFile, false))
            {
                Serialization.SerializeHeader(writer);

                // The foreach casts each element to WorkspaceInfo; an element of another type
                // throws InvalidCastException, which TrySaveWorkspaces treats as a failed attempt.
                foreach (WorkspaceInfo wkInfo in workspaces)
                {
                    writer.WriteLine(Serialization.Serialize(wkInfo));
                }
                // The trailing blank line is skipped on reading, because Deserialize returns null
                // for empty lines.
                writer.WriteLine();
            }
        }

        static List<WorkspaceInfo> DoGetWorkspaces(string workspacesFile)
        {
            List<WorkspaceInfo> workspaces = new List<WorkspaceInfo>();

            if (!File.Exists(workspacesFile))
                return workspaces;

            using (StreamReader reader = new StreamReader(workspacesFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    WorkspaceInfo wkInfo = Serialization.Deserialize(line);

                    if (wkInfo != null)
                        workspaces.Add(wkInfo);
                }

                return workspaces;
            }
        }

        static string DoGetInitialTreeSpec(
            string workspacesFile, Guid wkId)
        {
            if (!File.Exists(workspacesFile))
                return string.Empty;

            using (StreamReader reader = new StreamReader(workspacesFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A non-empty result comes only from a five-column line whose first column
                    // parses to wkId.
                    string initialTreeSpec =
                        Serialization.DeserializeInitialTreeSpec(line, wkId);

                    if (!string.IsNullOrEmpty(initialTreeSpec))
                        return initialTreeSpec;
                }
            }

            return string.Empty;
        }

        static void DoSetInitialTreeSpec(
           string workspacesFile, Guid wkId, string initialTreeSpec)
        {
            if (!File.Exists(workspacesFile))
                return;

            // The lines are kept in memory so the reader can be closed before the same file is
            // opened for writing.
            List<string> workspaceStrList = new List<string>();

            string line;
            using (StreamReader reader = new StreamReader(workspacesFile))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    WorkspaceInfo wkInfo = Serialization.Deserialize(line);

                    // Header comments, the blank line and unparsable lines are dropped here; the
                    // header is written again below, but unparsable lines are not kept.
                    if (wkInfo == null)
                        continue;

                    if (wkInfo.Id != wkId)
                    {
                        // Other workspaces keep their original text unchanged, including any tree
                        // spec they carry.
                        workspaceStrList.Add(line);
                        continue;
                    }

                    // The matching workspace's line is rebuilt from the parsed info with the new
                    // spec appended, which replaces any spec it had before.
                    workspaceStrList.Add(
                        Serialization.SerializeWithInitialTreeSpec(wkInfo, initialTreeSpec));
                }
            }

            using (StreamWriter writer = new StreamWriter(workspacesFile))
            {
                Serialization.SerializeHeader(writer);

                foreach (string wkStr in workspaceStrList)
                {
                    writer.WriteLine(wkStr);
                }

                writer.WriteLine();
            }
        }

        static void DoRemoveInitialTreeSpec(
            string workspacesFile, Guid wkId)
        {
            if (!File.Exists(workspacesFile))
                return;

            List<string> workspaceStrList = new List<string>();

            string line;
            using (StreamReader reader = new StreamReader(workspacesFile))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    WorkspaceInfo wkInfo = Serialization.Deserialize(line);

                    if (wkInfo == null)
                        continue;

                    if (wkInfo.Id != wkId)
                    {
                        workspaceStrList.Add(line);
                        continue;
                    }

                    // Rebuilding the line with plain Serialize leaves out the trailing spec
                    // column, which is how the spec is removed.
                    workspaceStrList.Add(
                        Serialization.Serialize(wkInfo));
                }
            }

            using (StreamWriter writer = new StreamWriter(workspacesFile))
            {
                Serialization.SerializeHeader(writer);

                foreach (string wkStr in workspaceStrList)
                {
                    writer.WriteLine(wkStr);
                }

                writer.WriteLine();
            }
        }

        static class Serialization
        {
            /// <summary>
            /// Leading whitespace is trimmed, so an indented "//" line is also a comment. A fourth
            /// column equal to "network" or "dynamic", compared case-insensitively, selects a
            /// virtual workspace built only from the line's values. Other lines become standard
            /// workspaces that are passed through WorkspaceInfoDataStore.ReadWorkspaceInfo. For
            /// example, "&lt;guid&gt;\twk\t/home/wk\tDYNAMIC" gives a Dynamic workspace named "wk".
            /// </summary>
            internal static WorkspaceInfo Deserialize(string line)
            {
                line = line.TrimStart();

                if (line.StartsWith(COMMENT))
                    return null;

                if (string.IsNullOrEmpty(line))
                    return null;

                string[] wkInfoParts = line.Split(SEPARATOR);

                // A valid line needs at least three columns: id, name and path.
                if (wkInfoParts.Length < 3)
                {
                    mLog.ErrorFormat(
                        "Error reading workspaces file. Wrong line '{0}'", line);

                    return null;
                }

                if ((wkInfoParts.Length >= 4)
                    && (string.Compare(wkInfoParts[3], NETWORK_KEYWORD, true) == 0))
                    return DeserializeVirtual(wkInfoParts, WorkspaceInfo.Type.Network);

                if ((wkInfoParts.Length >= 4)
                    && (string.Compare(wkInfoParts[3], DYNAMIC_KEYWORD, true) == 0))
                    return DeserializeVirtual(wkInfoParts, WorkspaceInfo.Type.Dynamic);

                try
                {
                    Guid wkId;

                    if (!TryParseGuid(wkInfoParts[0], out wkId))
                    {
                        mLog.ErrorFormat(
                            "Error parsing GUID in workspaces file. Wrong line '{0}'", line);

                        return null;
                    }

                    // For a standard workspace the name column is not used; the info is built from
                    // the GUID and path with an empty name, and any exception raised while reading
                    // it gives null.
                    return WorkspaceInfoDataStore.ReadWorkspaceInfo(
                        new WorkspaceInfo(string.Empty, wkInfoParts[2], wkId,
                        WorkspaceInfo.Type.Standard));
                }
                catch
                {
                    mLog.ErrorFormat(
                        "Error reading workspaces file. Wrong workspace in '{0}'", line);

                    return null;
                }
            }

            internal static string DeserializeInitialTreeSpec(
                string line, Guid wkId)
            {
                line = line.TrimStart();

                if (line.StartsWith(COMMENT))
                    return null;

                string[] wkInfoParts = line.Split(SEPARATOR);

                // Exactly five columns are required: the four columns Serialize writes for a
                // network or dynamic workspace, plus the appended spec.
                if (wkInfoParts.Length != 5)
                    return null;

                Guid itWkId;

                if (!TryParseGuid(wkInfoParts[0], out itWkId))
                    return null;

                if (itWkId != wkId)
                    return null;

                return wkInfoParts[4];
            }

            /// <summary>
            /// Both header lines start with the comment marker, so Deserialize skips them when
            /// reading the file back.
            /// </summary>
            internal static void SerializeHeader(StreamWriter writer)
            {
                writer.WriteLine("// Known Unity VCS workspaces");
                writer.WriteLine("// Workspace ID\tWorkspace name\tWorkspace path\t[dynamic]");
            }

            /// <summary>
            /// Writes id, name and client path separated by tabs. If IsNetwork is true, "network"
            /// is appended and IsDynamic is not checked. Otherwise "dynamic" is appended when
            /// IsDynamic is true.
            /// </summary>
            internal static string Serialize(WorkspaceInfo wkInfo)
            {
                string result = string.Format(
                    "{1}{0}{2}{0}{3}",
                    SEPARATOR,
                    wkInfo.Id,
                    wkInfo.Name,
                    wkInfo.ClientPath);

                if (wkInfo.IsNetwork)
                    return result + SEPARATOR + NETWORK_KEYWORD;

                if (wkInfo.IsDynamic)
                    return result + SEPARATOR + DYNAMIC_KEYWORD;

                return result;
            }

            internal static string SerializeWithInitialTreeSpec(
                WorkspaceInfo wkInfo, string initialTreeSpec)
            {
                return Serialize(wkInfo) + SEPARATOR + initialTreeSpec;
            }

            /// <summary>
            /// The name and path are taken directly from columns 1 and 2; nothing is read from the
            /// workspace itself.
            /// </summary>
            static WorkspaceInfo DeserializeVirtual(
                string[] parts, WorkspaceInfo.Type type)
            {
                Guid wkId;

                if (!TryParseGuid(parts[0], out wkId))
                {
                    mLog.ErrorFormat(
                        "Error reading dynamic wkInfo: {0}", String.Join(SEPARATOR.ToString(), parts));

                    return null;
                }

                return new WorkspaceInfo(
                    parts[1],
                    parts[2],
                    wkId,
                    type);
            }

            /// <summary>
            /// The Guid constructor throws on malformed or null input; this turns that into false
            /// with Guid.Empty as the output.
            /// </summary>
            static bool TryParseGuid(
                string str,
                out Guid guid)
            {
                try
                {
                    guid = new Guid(str);
                    return true;
                }
                catch
                {
                    guid = Guid.Empty;
                    return false;
                }
            }

            const string COMMENT = "//";
            const string DYNAMIC_KEYWORD = "dynamic";
            const string NETWORK_KEYWORD = "network";
            const char SEPARATOR = '\t';
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
        /// <summary>
        /// This single lock is shared by every public entry point, including the save retries.
        /// </summary>
        static readonly object mWorkspacesFileLock = new object();
    }
}
