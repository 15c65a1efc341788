/*
 * Writes a list of ChangeInfo objects to a stream in the compact binary form that
 * DeserializeChanges reads back. First, one pass collects the distinct repository specs, mount
 * points and revision-owner SEIDs into tables. Those tables are written before any change, so each
 * change can refer to shared objects by a 16-bit index instead of repeating them. A change count
 * follows, then each change's fields in a fixed order, with a boolean or kind byte ahead of every
 * optional part. The reader accepts the stream only if its first byte equals CURRENT_VERSION.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
    public static class SerializeChanges
    {
        internal const byte CURRENT_VERSION = 1;

        public static void Serialize(Stream stream, List<ChangeInfo> changes)
        {
            var writer = new PlasticBinaryWriter(stream);

            writer.WriteByte(CURRENT_VERSION);

            var repSpecs = new List<RepositorySpec>();
            var mountPoints = new List<MountPointWithPath>();
            var seids = new List<SEID>();
            // Fills the three tables in first-seen order. The positions of entries in them are the
            // indexes SerializeChange later writes, so the tables must not change between this
            // call and the loop below.
            LookForRepSpecsMountPointsAndSeids(changes, repSpecs, mountPoints, seids);

            RepSpecDataStore.WriteRepSpecs(writer, repSpecs);
            // Mount points are written after the spec table because each one stores its spec's
            // index into it.
            SerializeMountPointWithPaths(writer, mountPoints, repSpecs);
            SeidDataStore.WriteSeids(writer, seids);

            // The count is written even for an empty list, so the reader gets zero and stops; the
            // early return then skips the change loop.
            writer.WriteUInt32((uint)changes.Count);

            if (changes.Count == 0)
                return;

            foreach (ChangeInfo change in changes)
                SerializeChange(writer, change, repSpecs, mountPoints, seids);

            writer.Flush();
        }

        static void SerializeChange(
            PlasticBinaryWriter writer, ChangeInfo change,
            List<RepositorySpec> repSpecs,
            List<MountPointWithPath> mountPoints,
            List<SEID> seids)
        {
            writer.WriteString(change.Path);

            // Each optional value is preceded by a presence flag that tells the reader whether to
            // read it; the order of these writes must match DeserializeChange exactly.
            bool hasOldPath = change.OldPath != null;
            writer.WriteBool(hasOldPath);
            if (hasOldPath)
            {
                writer.WriteString(change.OldPath);
            }

            writer.WriteInt16((short)change.DataType);
            writer.WriteInt16((short)change.ChangeTypes);

            XlinkKind xlinkKind = GetXlinkKind(change.ClientXLink);
            writer.WriteByte((byte)xlinkKind);
            if (xlinkKind != XlinkKind.None)
                WriteXlink(writer, repSpecs, change.ClientXLink);

            bool hasRevInfo = change.RevInfo != null;
            writer.WriteBool(hasRevInfo);
            if (hasRevInfo)
            {
                CM.WorkspaceServer.RevisionInfoDataStore.WriteRevisionInfo(
                    writer, change.RevInfo, seids, true);
            }

            bool hasReplacedRevInfo = change.ReplacedRevInfo != null;
            writer.WriteBool(hasReplacedRevInfo);
            if (hasReplacedRevInfo)
            {
                CM.WorkspaceServer.RevisionInfoDataStore.WriteRevisionInfo(
                    writer, change.ReplacedRevInfo, seids, true);
            }

            // Mount is always found, having been added during collection. A null XlinkParentMount
            // is written as -1 because IndexOf finds no null entry, and the reader treats -1 as
            // having no parent.
            writer.WriteInt16((short)mountPoints.IndexOf(change.Mount));
            writer.WriteInt16((short)mountPoints.IndexOf(change.XlinkParentMount));

            SerializeFsNode(writer, change.LocalInfo);

            bool hasWkLocalInfo = change.WkLocalInfo != null;
            writer.WriteBool(hasWkLocalInfo);
            if (hasWkLocalInfo)
                WriteFileLocalInfo(writer, change.WkLocalInfo);
        }

        static void WriteFileLocalInfo(PlasticBinaryWriter writer, FileLocalInfo localInfo)
        {
            writer.WriteInt64(localInfo.UtcTimestamp.Ticks);

            // A null hash is written as an empty string, so it reads back as empty rather than
            // null.
            string hash = localInfo.Hash != null ? localInfo.Hash : string.Empty;
            writer.WriteString(hash);

            writer.WriteInt64(localInfo.Size);
        }

        static void SerializeMountPointWithPaths(
            PlasticBinaryWriter writer,
            List<MountPointWithPath> mountPoints,
            List<RepositorySpec> repSpecs)
        {
            // The count is stored as a 16-bit value to match the reader's ReadInt16.
            writer.WriteInt16((short)mountPoints.Count);

            foreach (MountPointWithPath mount in mountPoints)
            {
                SerializeMountPointWithPath(writer, mount, repSpecs);
            }
        }

        static void SerializeMountPointWithPath(
            PlasticBinaryWriter writer, 
            MountPointWithPath mount,
            List<RepositorySpec> repSpecs)
        {
            MountPointIdSerializer.Serialize(mount.Id, writer);
            writer.WriteInt16((short)repSpecs.IndexOf(mount.RepSpec));
            writer.WriteString(mount.MountPath);
        }

        static void SerializeFsNode(PlasticBinaryWriter writer, Codice.Client.Common.FsNode fsNode)
        {
            writer.WriteBool(fsNode.ReadOnly);
            writer.WriteBool(fsNode.IsDir);
            writer.WriteInt64(fsNode.LastModifiedUtc.Ticks);
            writer.WriteString(fsNode.Name);
            writer.WriteInt64(fsNode.Size);
            writer.WriteInt32(fsNode.Protection);
            writer.WriteBool(fsNode.IsSymlink);
        }

        static void LookForRepSpecsMountPointsAndSeids(
            List<ChangeInfo> changes,
            List<RepositorySpec> repSpecs,
            List<MountPointWithPath> mountPoints,
            List<SEID> seids)
        {
            // List.Contains uses Equals, so a spec or mount that compares equal to one already
            // collected is stored once and shared by index.
            foreach (ChangeInfo change in changes)
            {
                RepositorySpec repSpec = change.RepositorySpec;

                if (!repSpecs.Contains(repSpec))
                    repSpecs.Add(repSpec);

                ClientXlink xlink = change.ClientXLink;

                if (xlink != null)
                {
                    if (!repSpecs.Contains(xlink.RepSpec))
                        repSpecs.Add(xlink.RepSpec);
                }

                // Every change must have a non-null Mount here, since its RepSpec is read without
                // a check.
                MountPointWithPath mount = change.Mount;

                if (!repSpecs.Contains(mount.RepSpec))
                    repSpecs.Add(mount.RepSpec);

                if (!mountPoints.Contains(mount))
                    mountPoints.Add(mount);

                MountPointWithPath xlinkParentMount = change.XlinkParentMount;

                if (xlinkParentMount != null)
                {
                    if (!repSpecs.Contains(xlinkParentMount.RepSpec))
                        repSpecs.Add(xlinkParentMount.RepSpec);

                    if (!mountPoints.Contains(xlinkParentMount))
                        mountPoints.Add(xlinkParentMount);
                }

                // SEIDs are gathered only from revision info; the replaced revision's owner is
                // gathered even when RevInfo is null.
                SEID seid = change.RevInfo != null ? change.RevInfo.Owner : null;

                if (seid != null)
                {
                    if (!seids.Contains(seid))
                        seids.Add(seid);
                }

                if (change.ReplacedRevInfo == null)
                    continue;

                SEID replacedSeid = change.ReplacedRevInfo.Owner;

                if (replacedSeid != null)
                {
                    if (!seids.Contains(replacedSeid))
                        seids.Add(replacedSeid);
                }
            }
        }

        /// <summary>
        /// Folds the null check and the Writable flag into one value: None, Writable or ReadOnly.
        /// </summary>
        static XlinkKind GetXlinkKind(ClientXlink xlink)
        {
            if (xlink == null)
                return XlinkKind.None;

            return xlink.Writable ? XlinkKind.Writable : XlinkKind.ReadOnly;
        }

        /// <summary>
        /// The field order must match ReadXlink's initializer. The xlink's spec is written as an
        /// index into the spec table, which already holds it from the collection pass.
        /// </summary>
        static void WriteXlink(
            PlasticBinaryWriter writer, System.Collections.IList repSpecs, ClientXlink xlink)
        {
            SerializedObjectManager.SerializeGUID(xlink.GUID, writer);
            writer.WriteString(xlink.Name);
            SerializedObjectManager.SerializeGUID(xlink.ChangesetGuid, writer);
            writer.WriteInt64(xlink.ChangesetId);
            writer.WriteString(xlink.Root);
            writer.WriteInt16((short)repSpecs.IndexOf(xlink.RepSpec));
            writer.WriteBool(xlink.RelativeRepository);
            writer.WriteBool(xlink.RelativeServer);
            TreeXlinkExpansionRules.Write(writer, xlink.ExpansionRules);
        }
    }
}
