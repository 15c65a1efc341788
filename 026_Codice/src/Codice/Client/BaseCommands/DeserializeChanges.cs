/*
 * Rebuilds a list of ChangeInfo objects from the binary stream written by
 * SerializeChanges.Serialize. The stream starts with a version byte, then three shared tables:
 * repository specs, mount points that point into the spec table by index, and SEIDs. A change
 * count and the changes follow, and each change's mount, xlink and revision-owner references are
 * resolved against those tables. The format carries no field tags, so every read must keep the
 * order and width of the matching write. A version mismatch yields an empty list rather than an
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
    public static class DeserializeChanges
    {
        public static List<ChangeInfo> Deserialize(Stream stream)
        {
            PlasticBinaryReader reader = new PlasticBinaryReader(stream);

            try
            {
                // Only the exact CURRENT_VERSION is accepted; any other first byte returns an
                // empty list, and the finally block still closes the reader.
                if (reader.ReadByte() != SerializeChanges.CURRENT_VERSION)
                    return new List<ChangeInfo>();

                // The tables must be read before the changes, because each change refers to
                // entries by position; the mount table also needs repSpecs already loaded.
                List<RepositorySpec> repSpecs = RepSpecDataStore.ReadRepSpecs(reader);
                List<MountPointWithPath> mountPoints = DeserializeMountPointWithPaths(reader, repSpecs);
                List<SEID> seids = SeidDataStore.ReadSeids(reader);

                uint nChanges = reader.ReadUInt32();
                List<ChangeInfo> result = new List<ChangeInfo>((int)nChanges);

                if (nChanges == 0)
                    return result;

                for (uint i = 0; i < nChanges; i++)
                    result.Add(DeserializeChange(reader, repSpecs, mountPoints, seids));

                return result;
            }
            finally
            {
                // Runs on every exit, including the early returns and any exception thrown by a
                // read.
                reader.Close();
            }
        }

        static ChangeInfo DeserializeChange(
            PlasticBinaryReader reader,
            List<RepositorySpec> repSpecs,
            List<MountPointWithPath> mountPoints,
            List<SEID> seids)
        {
            ChangeInfo ret = new ChangeInfo();
            ret.Path = reader.ReadString();

            bool hasOldPath = reader.ReadBoolean();
            if (hasOldPath)
                ret.OldPath = reader.ReadString();

            // Both enums were written as 16-bit values, so they are read back with ReadInt16 and
            // cast.
            ret.DataType = (EnumRevisionType)reader.ReadInt16();
            ret.ChangeTypes = (ChangeTypes)reader.ReadInt16();

            // One byte carries both presence and writability: None means no xlink record follows,
            // and Writable versus ReadOnly sets ClientXLink.Writable, which the xlink record
            // itself does not carry.
            XlinkKind xlinkKind = (XlinkKind)reader.ReadByte();
            if (xlinkKind != XlinkKind.None)
            {
                ret.ClientXLink = ReadXlink(reader, repSpecs);
                ret.ClientXLink.Writable = xlinkKind == XlinkKind.Writable;
            }

            bool hasRevInfo = reader.ReadBoolean();
            if (hasRevInfo)
            {
                // Receives the SEID table read earlier, the same list the writer passed to
                // WriteRevisionInfo.
                ret.RevInfo = CM.WorkspaceServer.RevisionInfoDataStore.ReadRevisionInfo(
                    reader, null, null, seids, true);
            }

            bool hasReplacedRevInfo = reader.ReadBoolean();
            if (hasReplacedRevInfo)
            {
                ret.ReplacedRevInfo = CM.WorkspaceServer.RevisionInfoDataStore.ReadRevisionInfo(
                    reader, null, null, seids, true);
            }

            // The mount index is always present. The xlink parent index is -1 when the writer had
            // no parent mount, because IndexOf on a null reference finds nothing in a table that
            // holds no nulls.
            ret.Mount = mountPoints[reader.ReadInt16()];

            int xlinkParentIdx = reader.ReadInt16();
            if (xlinkParentIdx != -1)
                ret.XlinkParentMount = mountPoints[xlinkParentIdx];

            ret.LocalInfo = DeserializeFsNode(reader);

            bool hasWkLocalInfo = reader.ReadBoolean();
            if (hasWkLocalInfo)
                ret.WkLocalInfo = ReadFilelocalInfo(reader);

            return ret;
        }

        static FileLocalInfo ReadFilelocalInfo(PlasticBinaryReader reader)
        {
            // The stream order is timestamp ticks, hash, size, while the constructor takes
            // timestamp, size, hash; a hash written as null arrives here as an empty string.
            var utcTimeStamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            string hash = reader.ReadString();
            long fsNodeSize = reader.ReadInt64();

            return new FileLocalInfo(utcTimeStamp, fsNodeSize, hash);
        }

        static List<MountPointWithPath> DeserializeMountPointWithPaths(
            PlasticBinaryReader reader, List<RepositorySpec> repSpecs)
        {
            short nMounts = reader.ReadInt16();
            List<MountPointWithPath> ret = new List<MountPointWithPath>(nMounts);

            for (short i = 0; i < nMounts; i++)
            {
                ret.Add(DeserializeMountPointWithPath(reader, repSpecs));
            }

            return ret;
        }

        static MountPointWithPath DeserializeMountPointWithPath(
            PlasticBinaryReader reader, List<RepositorySpec> repSpecs)
        {
            MountPointId id = MountPointIdSerializer.Deserialize(reader);
            short repSpecIndex = reader.ReadInt16();
            // The index points into the table filled by ReadRepSpecs, so that table must be
            // complete before any mount is read.
            RepositorySpec repSpec = repSpecs[repSpecIndex];
            string path = reader.ReadString();
            
            return new MountPointWithPath(id, repSpec, path);
        }

        static FsNode DeserializeFsNode(PlasticBinaryReader reader)
        {
            // C# evaluates arguments left to right, so the reads follow the writer's order:
            // read-only flag, directory flag, modified ticks, name, size, protection, symlink
            // flag.
            return new FsNode(
                reader.ReadBoolean(),
                reader.ReadBoolean(),
                new DateTime(reader.ReadInt64(), DateTimeKind.Utc),
                reader.ReadString(),
                reader.ReadInt64(),
                reader.ReadInt32(),
                reader.ReadBoolean());
        }

        static ClientXlink ReadXlink(PlasticBinaryReader reader, IList repSpecs)
        {
            // Object initializer assignments also run in textual order, matching WriteXlink field
            // by field; Writable is left for the caller to set from the kind byte.
            return new ClientXlink()
            {
                GUID = SerializedObjectManager.DeserializeGUID(reader),
                Name = reader.ReadString(),
                ChangesetGuid = SerializedObjectManager.DeserializeGUID(reader),
                ChangesetId = reader.ReadInt64(),
                Root = reader.ReadString(),
                RepSpec = repSpecs[reader.ReadInt16()] as RepositorySpec,
                RelativeRepository = reader.ReadBoolean(),
                RelativeServer = reader.ReadBoolean(),
                ExpansionRules = TreeXlinkExpansionRules.Read(reader),
            };
        }
    }
}
