/*
 * Reads and writes the file that stores a workspace tree, its loaded changeset id and its
 * transformer rules, choosing between the current and a legacy format by a version byte in the
 * header. Reads open the file, check that version, and pass the stream and a pooled buffer to
 * ReadWorkspaceTree or ReadLegacyWorkspaceTree. Writes go through SerializeWorkspaceContentOnFile,
 * which picks the writer. A normal save writes a temporary file whose path goes back to the
 * caller, while an incremental update first checks the existing file, then copies it and rewrites
 * only the copy. Every buffer taken from the FlexibleBufferPool is returned in a finally block,
 * and WriteExternalLogFile saves corruption and version-mismatch diagnostics for a workspace.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.WkTree;
using Codice.Utils.Buffers;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer
{
    public static class WorkspaceTreeDataStore
    {
        /// <summary>
        /// Result of a read; a missing file or one too short to hold the header yields a null tree,
        /// -1 as the changeset id and null rules.
        /// </summary>
        public struct Content
        {
            public readonly WorkspaceTreeNode WorkspaceTree;
            public readonly long LoadedChangesetId;
            public readonly List<ExtendedTransformerRule> TransformerRules;

            public Content(
                WorkspaceTreeNode wkTree,
                long loadedCsetId,
                List<ExtendedTransformerRule> rules)
            {
                WorkspaceTree = wkTree;
                LoadedChangesetId = loadedCsetId;
                TransformerRules = rules;
            }
        }

        /// <summary>
        /// Uses a fixed placeholder WorkspaceInfo so tests can read a file without a real
        /// workspace, but version checks still apply.
        /// </summary>
        public static Content ReadWorkspaceContentForTesting(
            string filePath,
            IWorkspaceRevisionInfoCache revisionCache,
            FlexibleBufferPool bufferPool)
        {
            return ReadWorkspaceContentFromFile(
                new WorkspaceInfo("TESTING_WK", "TESTING_WK"),
                filePath, revisionCache, bufferPool);
        }

        /// <summary>
        /// A file whose version is newer than WriteWorkspaceTree.VERSION still makes this throw.
        /// </summary>
        public static long ReadLoadedChangesetForTesting(
            string filePath,
            FlexibleBufferPool bufferPool)
        {
            return ReadLoadedChangesetFromFile(
                new WorkspaceInfo("TESTING_WK", "TESTING_WK"),
                filePath, bufferPool);
        }

        /// <summary>
        /// Always writes the new format, whatever the client configuration says, and
        /// FileMode.Create replaces any existing file.
        /// </summary>
        public static void WriteWorkspaceTreeForTesting(
            string filePath,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            System.Collections.Generic.IList<ExtendedTransformerRule> rules,
            FlexibleBufferPool bufferPool)
        {
            using (FileStream file = new FileStream(
                filePath, FileMode.Create, FileAccess.Write))
            {
                SerializeWorkspaceContentOnFile(
                    file, wkTree,
                    loadedChangesetId, rules, bufferPool,
                    true);
            }
        }

        internal static long ReadLoadedChangesetId(
            WorkspaceInfo wkInfo,
            string wkTreeFile,
            FlexibleBufferPool bufferPool)
        {
            // Environment.TickCount counts milliseconds, and the finally block logs the elapsed
            // time even when the read fails.
            int before = Environment.TickCount;

            try
            {
                return ReadLoadedChangesetFromFile(
                    wkInfo, wkTreeFile, bufferPool);
            }
            catch (Exception e)
            {
                // Every read failure is passed to HandleReadingException along with the workspace
                // path and a label for what was being read, and the exception it returns is thrown
                // from here.
                throw OpenFileForReading.HandleReadingException(
                    e, wkInfo.ClientPath, "changeset id");
            }
            finally
            {
                mLog.DebugFormat("Read loaded changeset id for '{0}' in {1} ms",
                    wkInfo.ClientPath, Environment.TickCount - before);
            }
        }

        /// <summary>
        /// Uses the same timing and exception translation as ReadLoadedChangesetId, with the label
        /// wktree.
        /// </summary>
        internal static Content ReadWorkspaceTreeContent(
            WorkspaceInfo wkInfo,
            string wkTreeFile,
            IWorkspaceRevisionInfoCache revisionCache,
            FlexibleBufferPool bufferPool)
        {
            int before = Environment.TickCount;

            try
            {
                return ReadWorkspaceContentFromFile(
                    wkInfo, wkTreeFile, revisionCache, bufferPool);
            }
            catch (Exception e)
            {
                throw OpenFileForReading.HandleReadingException(
                    e, wkInfo.ClientPath, "wktree");
            }
            finally
            {
                mLog.DebugFormat("Read wktree for '{0}' in {1} ms",
                    wkInfo.ClientPath, Environment.TickCount - before);
            }
        }

        /// <summary>
        /// Returns the path of a newly written temporary file, or null when there is no tree, and
        /// nothing is written in that case.
        /// </summary>
        internal static string SaveWorkspaceContentOnTmpFile(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            FlexibleBufferPool bufferPool)
        {
            int before = Environment.TickCount;

            if (wkTree == null)
                return null;

            string tmpWkTreeFilePath = WorkspaceSecureCopy.GetTmpFile(wkInfo);

            // The file is opened outside the try, so if opening fails the exception propagates
            // without the cleanup below.
            FileStream tmpFile = new FileStream(
                tmpWkTreeFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);

            try
            {
                SerializeWorkspaceContentOnFile(
                    tmpFile, wkTree, loadedChangesetId, rules, bufferPool,
                    ClientConfig.Get().IsNewWorkspaceTreeFormatEnabled());
                // The file is closed before Clean, and the tree's changes are cleared only after a
                // successful write, so a failed save leaves them in the tree.
                tmpFile.Close();

                CleanChangesAfterSaveWorkspaceTree.Clean(wkTree);

                return tmpWkTreeFilePath;
            }
            catch (Exception e)
            {
                mLog.WarnFormat("Error writting workspace tree for {0}. {1}",
                    wkInfo.ClientPath, e.Message);

                // On failure the partial temporary file is closed and deleted, then the original
                // exception is rethrown unchanged.
                tmpFile.Close();
                File.Delete(tmpWkTreeFilePath);
                throw;
            }
            finally
            {
                mLog.DebugFormat("SaveWorkspaceTree on tmp file {0} ms",
                   Environment.TickCount - before);
            }
        }

        /// <summary>
        /// Returns true with newWkTreeContentPath set to an updated copy of the existing file;
        /// returns false with the path left null when there is no tree, the new format is off, the
        /// file does not exist or CanUpdate refuses, and no file is written in those cases.
        /// </summary>
        internal static bool TryUpdateWorkspaceTreeOnTmpFile(
            WorkspaceInfo wkInfo,
            string wkTreeFilePath,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            FlexibleBufferPool bufferPool,
            out string newWkTreeContentPath)
        {
            newWkTreeContentPath = null;

            int before = Environment.TickCount;

            if (wkTree == null)
                return false;

            // Incremental update is tied to the new format, so with it disabled this path is
            // skipped entirely.
            if (!ClientConfig.Get().IsNewWorkspaceTreeFormatEnabled())
                return false;

            if (!File.Exists(wkTreeFilePath))
                return false;

            List<WorkspaceTreeNode> checkedInNodes;

            FileStream reader = new FileStream(
                wkTreeFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            // The check uses a small 128-byte buffer, while the update below takes the pool's
            // largest one; CanUpdate also returns the checked-in nodes that the update rewrites.
            byte[] buffer = bufferPool.TakeBuffer(128, 0);
            try
            {
                if (!CheckCanUpdateWorkspaceTree.CanUpdate(
                        wkInfo, wkTree, reader, buffer, out checkedInNodes))
                {
                    return false;
                }
            }
            finally
            {
                bufferPool.ReturnBuffer(buffer);
                reader.Close();
            }

            //if update has been verified we can make a copy and work on it
            //we don't want to overwrite the original, just in case something goes
            //wrong during the update
            newWkTreeContentPath = WorkspaceSecureCopy.GetTmpFile(wkInfo);

            File.Copy(wkTreeFilePath, newWkTreeContentPath);

            mLog.DebugFormat("Copied wktree file for update in {0} ms",
                   Environment.TickCount - before);

            // Opened for read and write because UpdateWorkspaceTree rewrites the copy in place.
            reader = new FileStream(
                newWkTreeContentPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Write);

            buffer = bufferPool.TakeBuffer(bufferPool.MaxBufferSize, 0);
            try
            {
                UpdateWorkspaceTree.Update(
                    checkedInNodes, loadedChangesetId, reader, buffer);
                reader.Close();

                CleanChangesAfterSaveWorkspaceTree.Clean(wkTree);

                return true;
            }
            catch (Exception e)
            {
                mLog.WarnFormat("Error updating workspace tree for {0}. {1}",
                    wkInfo.ClientPath, e.Message);

                reader.Close();
                // Only the copy is deleted, and the original file at wkTreeFilePath is left as it
                // was.
                File.Delete(newWkTreeContentPath);
                throw;
            }
            finally
            {
                bufferPool.ReturnBuffer(buffer);

                mLog.DebugFormat("UpdateWorkspaceTree on tmp file {0} ms",
                   Environment.TickCount - before);
            }
        }

        /// <summary>
        /// Unlike the temporary-file save, this writes straight into the target file, and an
        /// exception propagates once the finally block has closed the file.
        /// </summary>
        internal static void SaveWorkspaceContentForDynamicWk(
            string wkTreeFile,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            FlexibleBufferPool bufferPool)
        {
            int before = Environment.TickCount;

            if (wkTree == null)
                return;

            // With OpenOrCreate an existing file is not truncated on open, so it is emptied
            // before writing. The 81920-byte buffer size batches the writes.
            FileStream file = new FileStream(
                wkTreeFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write, 81920);

            try
            {
                file.SetLength(0);

                SerializeWorkspaceContentOnFile(
                    file, wkTree, loadedChangesetId, rules, bufferPool,
                    ClientConfig.Get().IsNewWorkspaceTreeFormatEnabled());
            }
            finally
            {
                file.Close();

                mLog.DebugFormat("SaveWorkspaceTree for dynamic wk in {0} ms",
                   Environment.TickCount - before);
            }
        }

        /// <summary>
        /// The legacy writer works on the stream alone, while the new writer needs the pool's
        /// largest buffer, which is returned even if writing throws.
        /// </summary>
        internal static void SerializeWorkspaceContentOnFile(
            FileStream file,
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<ExtendedTransformerRule> rules,
            FlexibleBufferPool bufferPool,
            bool bUseNewFormat)
        {
            if (!bUseNewFormat)
            {
                WriteLegacyWorkspaceTree.Write(
                    wkTree, loadedChangesetId, rules, file);
                return;
            }

            byte[] buffer = bufferPool.TakeBuffer(bufferPool.MaxBufferSize, 0);
            try
            {
                WriteWorkspaceTree.Write(
                    wkTree, loadedChangesetId, rules, file, buffer);
            }
            finally
            {
                bufferPool.ReturnBuffer(buffer);
            }
        }

        /// <summary>
        /// A version above WriteWorkspaceTree.VERSION is logged, written to an external mismatch
        /// log and rejected with NEWER_WORKSPACE_VERSION. The current version passes silently,
        /// version 8 passes silently only while the new format is disabled, and any other older
        /// version is accepted with an info log.
        /// </summary>
        public static void CheckIsValidVersion(
            WorkspaceInfo wkInfo,
            byte fileVersion)
        {
            if (fileVersion > WriteWorkspaceTree.VERSION)
            {
                mLog.ErrorFormat(
                    "Newer workspace tree version for workspace '{0}': {1} (current: {2})",
                    wkInfo.ClientPath, fileVersion, WriteWorkspaceTree.VERSION);

                WriteExternalLogFile.WriteWorkspaceVersionMismatch(
                    wkInfo, fileVersion, WriteWorkspaceTree.VERSION);

                throw new CmClientException("NEWER_WORKSPACE_VERSION", wkInfo.ClientPath);
            }

            if (fileVersion == WriteWorkspaceTree.VERSION)
                return;

            if (!ClientConfig.Get().IsNewWorkspaceTreeFormatEnabled()
                && fileVersion == 8)
                return;

            mLog.InfoFormat(
                "Old workspace tree version for workspace '{0}': {1} (current: {2})",
                wkInfo.ClientPath, fileVersion, WriteWorkspaceTree.VERSION);
        }

        unsafe static Content ReadWorkspaceContentFromFile(
            WorkspaceInfo wkInfo,
            string filePath,
            IWorkspaceRevisionInfoCache revisionCache,
            FlexibleBufferPool bufferPool)
        {
            // A null stream from OpenFileForReading or a file shorter than the header counts as no
            // stored tree, not as an error.
            using (FileStream file = OpenFileForReading.Open(filePath))
            {
                if (file == null || file.Length < WriteWorkspaceTree.Headers.SIZE)
                    return new Content(null, -1, null);

                int dataLength = (int) file.Length;

                // For example, with a maximum buffer size of 1000 bytes a 600-byte file is read
                // whole in this first call, while for a 5000-byte file only the header is read
                // here and the rest stays in the stream for the reader.
                int headerLength = dataLength > bufferPool.MaxBufferSize ?
                    WriteWorkspaceTree.Headers.SIZE :
                    dataLength;

                int maxBufferSize = Math.Min(dataLength, bufferPool.MaxBufferSize);
                byte[] buffer = bufferPool.TakeBuffer(maxBufferSize, 0);
                try
                {
                    //if length is bigger than the max buffer size only read the header
                    int bytesRead = file.Read(buffer, 0, headerLength);

                    byte fileVersion;
                    fixed (byte* bufPtr = buffer)
                    {
                        // The version byte comes right after the tree header, at offset
                        // TREE_HEADER_SIZE.
                        fileVersion = *(bufPtr + WriteWorkspaceTree.TREE_HEADER_SIZE);

                        CheckIsValidVersion(wkInfo, fileVersion);
                    }

                    // The current version goes to ReadWorkspaceTree, and every older version that
                    // passed the check goes to the legacy reader, which also receives the version.
                    if (fileVersion == WriteWorkspaceTree.VERSION)
                    {
                        var result = ReadWorkspaceTree.Read(
                            dataLength, file, buffer,
                            25, bytesRead,
                            revisionCache);
                        return new Content(
                            result.WorkspaceTree,
                            result.LoadedChangesetId,
                            result.TransformerRules);
                    }

                    var resultLegacy = ReadLegacyWorkspaceTree.Read(
                        fileVersion, dataLength, file, buffer,
                        25, bytesRead,
                        revisionCache);
                    return new Content(
                            resultLegacy.WorkspaceTree,
                            resultLegacy.LoadedChangesetId,
                            resultLegacy.TransformerRules);
                }
                finally
                {
                    bufferPool.ReturnBuffer(buffer);
                }
            }
        }

        /// <summary>
        /// Reads only the first 33 bytes: the version byte at offset 24 and the changeset id that
        /// starts at offset 25.
        /// </summary>
        unsafe static long ReadLoadedChangesetFromFile(
            WorkspaceInfo wkInfo,
            string wkTreeFile,
            FlexibleBufferPool bufferPool)
        {
            using (FileStream file = OpenFileForReading.Open(wkTreeFile))
            {
                if (file == null ||
                    file.Length < 33)
                    return -1;

                byte[] buffer = bufferPool.TakeBuffer(33, 0);
                try
                {
                    file.Read(buffer, 0, 33);

                    fixed (byte* bufPtr = buffer)
                    {
                        byte version = *(bufPtr + 24);

                        CheckIsValidVersion(wkInfo, version);

                        // For versions below 9 the id is read as an 8-byte long covering offsets
                        // 25 to 32, which is why 33 bytes are read; later versions read a 4-byte
                        // int that is widened to long.
                        if (version < 9)
                            return *((long*)(bufPtr + 24 + sizeof(byte)));

                        return *((int*)(bufPtr + 24 + sizeof(byte)));
                    }
                }
                finally
                {
                    bufferPool.ReturnBuffer(buffer);
                }
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }

    static class WriteExternalLogFile
    {
        /// <summary>
        /// Best effort: any failure while collecting process details or writing the file is only
        /// logged at debug level, so the exception being reported is not replaced by a new one.
        /// </summary>
        internal static void WriteCorruptionException(
            WorkspaceInfo wkInfo,
            Exception innerException)
        {
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                using (System.Diagnostics.Process currentProcess =
                    System.Diagnostics.Process.GetCurrentProcess())
                {
                    builder.AppendLine("Process name: " + currentProcess.ProcessName);
                    builder.AppendLine("Process image: " + currentProcess.MainModule.FileName);
                    builder.AppendLine("Process started: " + FormatDateTime(currentProcess.StartTime));
                    builder.AppendLine("Error: " + innerException.Message);
                    builder.AppendLine("StackTrace: " + innerException.StackTrace);
                }

                // A timestamp down to milliseconds keeps separate reports from overwriting each
                // other unless two are written in the same millisecond.
                string filePath = WorkspaceConfigFile.GetPlasticWkConfigFile(
                    wkInfo, "wkcorruption." + FormatDateTime(DateTime.Now) + ".log");

                System.IO.File.WriteAllText(filePath, builder.ToString());
            }
            catch (Exception e)
            {
                mLog.DebugFormat("Workspace '{0}' corruption message cannot be saved because of the error: {1}",
                    wkInfo.ClientPath, e.Message);
            }
        }

        /// <summary>
        /// Follows the same best-effort pattern as WriteCorruptionException and records the file's
        /// version next to the version this code writes.
        /// </summary>
        internal static void WriteWorkspaceVersionMismatch(
            WorkspaceInfo wkInfo,
            int workspaceVersion,
            int requiredVersion)
        {
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                using (System.Diagnostics.Process currentProcess =
                    System.Diagnostics.Process.GetCurrentProcess())
                {
                    builder.AppendLine("Process name: " + currentProcess.ProcessName);
                    builder.AppendLine("Process image: " + currentProcess.MainModule.FileName);
                    builder.AppendLine("Process started: " + FormatDateTime(currentProcess.StartTime));
                    builder.AppendLine("Workspace current version: " + workspaceVersion);
                    builder.AppendLine("Required version: " + requiredVersion);
                }

                string filePath = WorkspaceConfigFile.GetPlasticWkConfigFile(
                    wkInfo, "wkmismatch." + FormatDateTime(DateTime.Now) + ".log");

                System.IO.File.WriteAllText(filePath, builder.ToString());
            }
            catch (Exception e)
            {
                mLog.DebugFormat("Workspace '{0}' version mismatch message cannot be saved because of the error: {1}",
                    wkInfo.ClientPath, e.Message);
            }
        }

        /// <summary>
        /// Uses only dots as separators, so the result can be placed inside a file name.
        /// </summary>
        static string FormatDateTime(DateTime date)
        {
            return date.ToString("yyyy.MM.dd.HH.mm.ss.fff");
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }
}
