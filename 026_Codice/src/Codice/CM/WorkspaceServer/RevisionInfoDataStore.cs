/*
 * Serializes a RevisionInfo as a fixed sequence of binary fields, and the reader must follow the
 * writer's order. The repository id width depends on the modules flag: one Int64 without it, two
 * UInt32 values with it, so writer and reader must be passed the same flag. The owner is stored as
 * an Int16 index into a seids list the caller supplies. When reading, a cache can supply an
 * existing instance for revisions that are not checked out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer
{
    public static class RevisionInfoDataStore
    {
        public static void WriteRevisionInfo(
            PlasticBinaryWriter writer,
            RevisionInfo revInfo,
            IList seids,
            bool bWriteRepositoryModules)
        {
            writer.WriteInt64(revInfo.Id);
            // With the flag off only repId.Id is written as Int64 and ModuleId is lost; with it
            // on, Id and ModuleId are written as two UInt32 values.
            WriteRepId(writer, revInfo.RepId, bWriteRepositoryModules);

            writer.WriteInt64(revInfo.ItemId);
            writer.WriteInt64(revInfo.BranchId);
            writer.WriteInt64(revInfo.Changeset);
            writer.WriteBool(revInfo.CheckedOut);
            writer.WriteInt64(revInfo.ParentId);

            // Expected path in the repo, used to calculate the local path
            // It is not required, can be discarded
            writer.WriteString(string.Empty);

            // A null hash is written as an empty string, so it reads back as string.Empty, not
            // null.
            string hash = revInfo.Hash == null ? string.Empty : revInfo.Hash;
            writer.WriteString(hash);

            writer.WriteInt64(revInfo.Size);
            writer.WriteInt16((short)revInfo.Type);
            // Only the ticks are stored; the reader rebuilds the value with new DateTime(ticks),
            // whose Kind is Unspecified.
            writer.WriteInt64(revInfo.UtcTimeStamp.Ticks);

            // The owner's position in seids is stored; an owner that is not in the list is written
            // as -1.
            writer.WriteInt16(
                (short)seids.IndexOf(revInfo.Owner));
        }

        public static RevisionInfo ReadRevisionInfo(
            PlasticBinaryReader reader,
            IWorkspaceRevisionInfoCache cache,
            RepositorySpec repSpec,
            IList seids,
            bool bReadRepositoryModules)
        {
            long revId = reader.ReadInt64();
            RepId repId = ReadRepId(reader, bReadRepositoryModules);

            long itemId = reader.ReadInt64();
            long branchId = reader.ReadInt64();
            long changeset = reader.ReadInt64();
            bool checkedOut = reader.ReadBoolean();
            long parentId = reader.ReadInt64();

            // Old implementation, not needed anymore
            reader.ReadString();

            string hash = reader.ReadString();

            long size = reader.ReadInt64();
            EnumRevisionType type = (EnumRevisionType)reader.ReadInt16();
            long utcTimeStamp = reader.ReadInt64();

            // Every field is read before the cache lookup, so the reader ends up past this record
            // whether or not the cache supplies the result.
            short sOwnerIdx = reader.ReadInt16();

            // The cache is used only when both cache and repSpec are given and the revision is not
            // checked out; on a hit, the values just read are discarded.
            if (cache != null && repSpec != null &&
                !checkedOut &&
                cache.TryGet(repSpec, revId, out RevisionInfo cachedRevInfo))
            {
                return cachedRevInfo;
            }

            RevisionInfo result = new RevisionInfo();
            result.Id = revId;
            result.RepId = repId;
            result.ItemId = itemId;
            result.BranchId = branchId;
            result.Changeset = changeset;
            result.ParentId = parentId;
            result.CheckedOut = checkedOut;
            result.Hash = hash;
            result.Size = size;
            result.Type = type;
            result.UtcTimeStamp = new DateTime(utcTimeStamp);
            // The index is looked up in the seids list the caller passes in, so that list must
            // hold the owners in the same order as the list used when writing.
            result.Owner = seids[sOwnerIdx] as SEID;

            // The value returned by cache.Add becomes the result, so the caller may get a
            // different instance from the one just built.
            if (cache != null && repSpec != null && !checkedOut)
                result = cache.Add(repSpec, result);

            return result;
        }

        static RepId ReadRepId(
            PlasticBinaryReader reader,
            bool bReadRepositoryModules)
        {
            // The old format holds a 64-bit value, which is narrowed to uint for the id; no module
            // id is read.
            if (!bReadRepositoryModules)
                return new RepId((uint)reader.ReadInt64());

            return new RepId(
                reader.ReadUInt32(),
                reader.ReadUInt32());
        }

        static void WriteRepId(
            PlasticBinaryWriter writer,
            RepId repId,
            bool bWriteRepositoryModules)
        {
            if (!bWriteRepositoryModules)
            {
                writer.WriteInt64(repId.Id);
                return;
            }

            writer.WriteUInt32(repId.Id);
            writer.WriteUInt32(repId.ModuleId);
        }
    }
}
