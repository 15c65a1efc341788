/*
 * Implements the archive console command, which moves file revision data into an external archive
 * file or, with --restore, brings archived data back into the repository. Both directions first
 * turn every remaining argument into an ArchiveEntry through GetArchiveEntries. That method
 * requires each spec to resolve to a revision that is not a directory and not checked out, with
 * all of them in one repository. Archiving streams the revisions through ArchiveFileDownloader
 * into the target file and then reports the downloaded segments to the server under a fresh GUID.
 * Restoring first checks that every revision's stored data points to an archive file that can be
 * found, then uploads the data again, segment by segment, inside a server transaction.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.CM.Common.Tree.Partial;

namespace Codice.Client.BaseCommands
{
    public class ArchiveCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Spec keeps the argument text for error messages. ExternalData is filled only during the
        /// restore check and is then read back when the data is uploaded again.
        /// </summary>
        class ArchiveEntry
        {
            internal string Spec = String.Empty;
            internal RevisionInfo RevInfo = null;
            internal ExternalDataInfo ExternalData = null;
        }

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ARCHIVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ARCHIVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ARCHIVE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] supportedCmds = new string[]
            {
                "-f",
                "--file",
                "--restore"
            };

            string incorrectOption;

            if (!CheckCommandOptions.Check(cla, supportedCmds, out incorrectOption))
            {
                notifier.NotifyError(incorrectOption);
                return 1;
            }

            // Archiving is the default, and restoring happens only when --restore is present.
            int result = (cla["--restore"] == null) ?
                Archive(notifier, cla) : Unarchive(notifier, cla);

            // The success message is printed only when the chosen path returned 0.
            if (result != 0)
                return result;

            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CommandFinishedSuccesfully));

            return result;
        }

        int Archive(
            ICmdNotifier notifier,
            CommandLineArguments cla)
        {
            string comment = GetComment(cla);

            // -f takes precedence over --file when both are given.
            string file = (cla["-f"] != null) ?
                cla["-f"] : cla["--file"];

            string directory = Environment.CurrentDirectory;

            // A given path is made absolute and split into folder and name. For example,
            // "out/a.arc" run from /work gives the directory /work/out and the file a.arc. Without
            // a path, the current directory is used.
            if (!String.IsNullOrEmpty(file))
            {
                file = Path.GetFullPath(file);
                directory = Path.GetDirectoryName(file);
                file = Path.GetFileName(file);
            }

            if (String.IsNullOrEmpty(file))
            {
                // The default name is the current local time in yyyyMMddHHmm form followed by
                // "-archived".
                file = DateTime.Now.ToString("yyyyMMddHHmm") + "-archived";
            }

            // The same GUID identifies the archive to the downloader and to the server's
            // ArchiveData call.
            Guid guid = Guid.NewGuid();

            ArchiveFileDownloader downloader =
                new ArchiveFileDownloader(guid, Path.Combine(directory, file));

            IItemHandler itemHandler = null;

            long totalSize = 0;
            RepId repId = RepId.Invalid;
            RepositorySpec repSpec;

            List<ArchiveEntry> archiveEntries =
                GetArchiveEntries(cla, out repSpec);

            foreach (ArchiveEntry archiveEntry in archiveEntries)
            {
                // totalSize adds up the uncompressed revision sizes and is compared with the bytes
                // actually written in the final report.
                totalSize += archiveEntry.RevInfo.Size;

                // The item handler and repository id are taken once, from the first entry. This is
                // enough because GetArchiveEntries allows only one repository.
                if (itemHandler == null)
                {
                    itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);
                    repId = archiveEntry.RevInfo.RepId;
                }

                downloader.Download(
                    itemHandler,
                    repSpec,
                    new DownloadFileInfo(
                        repSpec, archiveEntry.RevInfo,
                        false, archiveEntry.Spec, false));
            }

            // Downloads are queued per entry above and carried out together here.
            downloader.DownloadAll();

            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            List<DownloadedSegment> segments =
                downloader.GetDownloadedSegments();

            // Converts each downloaded segment, in the downloader's order, into the ArchiveSegment
            // form the server call expects.
            ArchiveSegment[] exportedSegments = new ArchiveSegment[segments.Count];

            int count = 0;

            foreach (DownloadedSegment segment in segments)
            {
                ArchiveSegment exportedSegment = new ArchiveSegment();

                exportedSegment.RevId = segment.RevId;
                exportedSegment.Segment = segment.Segment;
                exportedSegment.bLast = segment.Last;

                exportedSegments[count++] = exportedSegment;
            }

            itemHandler.ArchiveData(repId, exportedSegments, guid, comment, file);

            // Reports the original size against the compressed size written to the archive, both
            // in megabytes with three decimals.
            notifier.NotifyMessage(
                String.Format("Total {0:f3} Mb. Comp. {1:f3} Mb",
                GetMegaBytes.FromBytes(totalSize),
                GetMegaBytes.FromBytes(downloader.GetTotalBytesDownloaded())));

            return 0;
        }

        int Unarchive(
            ICmdNotifier notifier,
            CommandLineArguments cla)
        {
            RepositorySpec repSpec = null;
            List<ArchiveEntry> archiveEntries =
                GetArchiveEntries(cla, out repSpec);

            if (cla.ArgumentReadCount() == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The check runs before anything is written, so a missing or non-archived revision
            // stops the restore before the server is changed.
            CheckDataIsArchived(repSpec, archiveEntries);

            return UnarchiveData(repSpec, archiveEntries);
        }

        /// <summary>
        /// Reads every remaining argument. The first spec's repository becomes repSpec, and any
        /// later spec from another repository throws. With no arguments, the result is an empty
        /// list and repSpec stays null.
        /// </summary>
        static List<ArchiveEntry> GetArchiveEntries(
            CommandLineArguments cla,
            out RepositorySpec repSpec)
        {
            List<ArchiveEntry> archiveEntries = new List<ArchiveEntry>();
            SpecGenerator generator = new SpecGenerator();
            SpecResolver resolver = new SpecResolver();

            repSpec = null;
            string file;
            while ((file = cla.ReadArgument()) != null)
            {
                BaseRevSpec revSpec = generator.GenRevSpec(false, file);

                if (revSpec == null)
                {
                    generator.ExceptIncorrectSpec(file);
                }

                ObjectInfo objInfo = resolver.GetObjectInfoFromSpec(revSpec);

                if (objInfo == null)
                {
                    throw new CmException("DOES_NOT_EXIST", file);
                }

                if (repSpec == null)
                {
                    repSpec = revSpec.repSpec;
                }

                else
                {
                    if (!revSpec.repSpec.Equals(repSpec))
                    {
                        throw new CmClientException("CANT_ARCHIVE_FROM_DIFFERENT_REPOSITORIES");
                    }
                }

                // Resolved specs are treated as revisions so that their type, checkout state, size
                // and ids can be read.
                RevisionInfo revInfo = objInfo as RevisionInfo;

                if (revInfo.Type == EnumRevisionType.enDirectory)
                {
                    throw new CmClientException("CANT_ARCHIVE_DIRECTORY", file);
                }

                if (revInfo.CheckedOut)
                {
                    throw new CmClientException("CANT_ARCHIVE_CHECKEDOUTREV", file);
                }

                ArchiveEntry archiveEntry = new ArchiveEntry();

                archiveEntry.Spec = file;
                archiveEntry.RevInfo = revInfo;

                archiveEntries.Add(archiveEntry);
            }

            return archiveEntries;
        }

        /// <summary>
        /// Requests the external data, segment 0, of every entry's revision in a single server
        /// call, using the first entry's repository id. Each returned record must be marked as
        /// archived, and its decoded ExternalDataInfo must point to a file that exists. That info
        /// is then stored on the matching entry.
        /// </summary>
        static void CheckDataIsArchived(
            RepositorySpec repSpec,
            List<ArchiveEntry> entries)
        {
            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(repSpec.Server);

            long[] revIds = new long[entries.Count];
            ulong[] segments = new ulong[entries.Count];
            EnumDataType[] dataTypes = new EnumDataType[entries.Count];

            int count = 0;

            foreach (ArchiveEntry entry in entries)
            {
                ArchiveEntry archiveEntry = entry;
                revIds[count] = archiveEntry.RevInfo.Id;
                segments[count] = 0;
                dataTypes[count] = EnumDataType.enExternal;
                count++;
            }

            DataPacket packet = itemHandler.GetObjectsData(
                entries[0].RevInfo.RepId,
                new LongArray(revIds), dataTypes, new ULongArray(segments));

            if (packet == null)
            {
                throw new CmClientException("CANT_FIND_DATA_FOR_ARCHIVED");
            }

            ExternalData.RequestExternalDataPath requestedExternalDataPath =
                new ExternalData.RequestExternalDataPath();

            PacketFileReader reader = packet.GetReader();
            try
            {
                PacketFileReader.FileData fileData =
                    new PacketFileReader.FileData();

                // One 0x500000-byte buffer is reused for every record read from the packet.
                fileData.Data = new byte[0x500000];

                while (!reader.Eof())
                {
                    reader.ReadFileData(ref fileData);

                    ArchiveEntry archiveEntry = GetEntry(entries, fileData.objId);

                    if (!fileData.IsArchivedData())
                    {
                        throw new CmClientException("CANT_RESTORE_NON_ARCHIVED_DATA", archiveEntry.Spec);
                    }

                    ExternalDataInfo externalDataInfo =
                        ExternalDataInfo.FromByteArray(fileData.Data);

                    string externalDataPath = ExternalData.FindExternalData(
                        fileData.objId, 0, externalDataInfo, archiveEntry.Spec,
                        requestedExternalDataPath);

                    // A null, empty or non-existing path is reported together with the archive's
                    // comment.
                    if (externalDataPath == null ||
                        externalDataPath == string.Empty ||
                        !File.Exists(externalDataPath))
                    {
                        throw new CmClientException("ERROR_ARCHIVE_CANT_RETRIEVE_DATA",
                            String.Empty, externalDataInfo.Comment, String.Empty);
                    }

                    archiveEntry.ExternalData = externalDataInfo;
                }
            }
            finally
            {
                // The reader is closed and the packet buffer released even when a check above
                // throws.
                reader.CloseRead();
                packet.ReleaseBuffer();
            }

            // A second pass catches revisions that the packet did not return at all, because their
            // entries still have no ExternalData.
            foreach (ArchiveEntry entry in entries)
            {
                ArchiveEntry archiveEntry = entry;
                if (archiveEntry.ExternalData == null)
                {
                    throw new CmClientException("ERROR_ARCHIVE_CANT_RETRIEVE_DATA",
                        "", "", archiveEntry.Spec);
                }
            }
        }

        /// <summary>
        /// Linear search by revision id that returns null when no entry matches.
        /// </summary>
        static ArchiveEntry GetEntry(IList entries, long revId)
        {
            foreach (ArchiveEntry entry in entries)
                if (entry.RevInfo.Id == revId)
                    return entry;

            return null;
        }

        /// <summary>
        /// Uses the dedicated server for the item handler and for committing or rolling back the
        /// transaction. The server is first told which revisions are being unarchived. Each entry's
        /// data is then read from its archive file and sent again with SetObjectData, one segment
        /// at a time, numbered from 0.
        /// </summary>
        int UnarchiveData(
            RepositorySpec repSpec,
            List<ArchiveEntry> entries)
        {
            string dedicatedServer =
                CmConnection.Get().GetDedicatedServer(repSpec.Server);

            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(dedicatedServer);

            PacketFileReader.FileData fileData = new PacketFileReader.FileData();

            fileData.Data = new byte[0x500000];

            ITransactionManager transactionManager = TransactionManager.Get();

            long total_size = 0;
            long total_data_size = 0;

            ExternalData.RequestExternalDataPath requestedExternalDataPath =
                new ExternalData.RequestExternalDataPath();

            transactionManager.CreateServerTransaction();
            try
            {
                RepId repId = entries[0].RevInfo.RepId;

                itemHandler.UnarchiveData(repId, GetRevIds(entries));

                foreach (ArchiveEntry entry in entries)
                {
                    ArchiveEntry archiveEntry = entry;
                    // Segment numbering starts again at 0 for every revision.
                    fileData.segment = 0;
                    total_size += archiveEntry.RevInfo.Size;

                    do
                    {
                        int copiedBytes = ExternalData.ReadExternalData(
                            archiveEntry.ExternalData, ref fileData,
                            archiveEntry.Spec, requestedExternalDataPath);

                        ObjectDataInfo objectDataInfo =
                            new ObjectDataInfo();

                        objectDataInfo.bBinary =
                            archiveEntry.RevInfo.Type == EnumRevisionType.enBinaryFile;
                        objectDataInfo.bLastSegment = fileData.bLastSegment;
                        // The compression type read from the archive is passed through unchanged,
                        // so the data is not recompressed.
                        objectDataInfo.CompressionType = (EnumCompressionType)fileData.compression;
                        objectDataInfo.DataType = EnumDataType.enData;
                        // Only copiedBytes are sent, because the shared buffer is larger than most
                        // segments.
                        objectDataInfo.Data = new byte[copiedBytes];
                        Buffer.BlockCopy(fileData.Data, 0, objectDataInfo.Data, 0, copiedBytes);

                        itemHandler.SetObjectData(
                            archiveEntry.RevInfo.RepId, archiveEntry.RevInfo.Id,
                            objectDataInfo, fileData.segment);

                        total_data_size += copiedBytes;

                        fileData.segment += 1;
                    }
                    while (!fileData.bLastSegment);
                }

                transactionManager.CommitServerTransaction(dedicatedServer);

                NotifyMessage(String.Format("Total {0:f3} Mb. Comp. {1:f3} Mb",
                    GetMegaBytes.FromBytes(total_size),
                    GetMegaBytes.FromBytes(total_data_size)));

                return 0;
            }
            catch (Exception e)
            {
                // Any failure rolls back the whole restore, so no revision is left half rewritten.
                // The error is reported and becomes exit code 1 instead of being thrown.
                transactionManager.RollbackServerTransaction(dedicatedServer);
                NotifyError(String.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdArchiveErrorRestore),
                    e.Message));
                return 1;
            }
        }

        /// <summary>
        /// Revision ids come out in the same order as the entries.
        /// </summary>
        static LongArray GetRevIds(IList entries)
        {
            long[] revids = new long[entries.Count];
            int count = 0;

            foreach (ArchiveEntry entry in entries)
                revids[count++] = entry.RevInfo.Id;

            return new LongArray(revids);
        }
    }
}
