/*
 * Decodes a whole workspace tree file held in one pinned byte array. Read first makes sure every
 * byte is in memory, then takes the header struct at dataOffset and jumps to each table's offset
 * to decode names, repositories, owners, xlink roots and transformer rules. It then walks the node
 * records recursively, starting right after the headers, and resolves their indexes through those
 * tables. The table readers can also refill a partial buffer from a FileStream through
 * EnsureAvailable; Read passes no file to them. The node and rule readers read straight from the
 * pointer and move a shared offset forward, so their read order must match the file layout field
 * for field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    /// <summary>
    /// Reads back the version 9 workspace tree file that WriteWorkspaceTree writes: the header,
    /// the node records depth first, then the tables the records index (transformer rules, xlink
    /// roots, names, repositories, owners).
    /// </summary>
    public static class ReadWorkspaceTree
    {
        /// <summary>
        /// The six table offsets that follow the 24 signature bytes and the version byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Headers
        {
            /// <summary>
            /// Six 4-byte ints. Read skips exactly this many bytes after dataOffset to reach the
            /// first node record.
            /// </summary>
            public const int SIZE = 24;

            internal int LoadedChangesetId;
            /// <summary>
            /// Start of the owner table; each node's RevisionSeidDataIndex points into it.
            /// </summary>
            internal int SeidDataOffset;
            internal int RepositoryOffset;
            internal int NamesOffset;
            /// <summary>
            /// -1 means the file has no xlink root table.
            /// </summary>
            internal int XlinkRootsOffset;
            /// <summary>
            /// -1 means the file has no transformer rules, and Read then returns null rules.
            /// </summary>
            internal int TransformerRulesOffset;
        }

        /// <summary>
        /// dataBuffer holds the first dataSize bytes of the file; when that is not the whole
        /// file, the file is read again in full. dataOffset is where the headers start.
        /// </summary>
        internal static unsafe ReadLegacyWorkspaceTree.Result Read(
            int treeSize,
            FileStream file,
            byte[] dataBuffer,
            int dataOffset,
            int dataSize,
            IWorkspaceRevisionInfoCache revisionCache)
        {
            byte[] data = dataBuffer;

            // dataBuffer starts at the file's first byte, so all offsets stay valid in the full
            // re-read copy. For example, with treeSize 100000 and dataSize 65536, a new
            // 100000-byte array is filled from position 0.
            if (dataSize < treeSize)
            {
                data = new byte[treeSize];
                file.Position = 0;
                ReadFully(file, data, treeSize);
            }

            // Pinning keeps pData valid for every pointer read below, including those in the
            // recursive ReadNode calls.
            fixed (byte* pData = data)
            {
                // Copies the six header ints straight from the bytes, without any alignment
                // requirement.
                Headers headers = *(Headers*)(pData + dataOffset);

                int offset = headers.NamesOffset;
                // All treeSize bytes are held and no file is passed on. A table running past
                // treeSize therefore raises EndOfStreamException in EnsureAvailable instead of
                // reading more.
                int available = treeSize;
                List<string> names = ReadStrings(
                    pData, data, ref offset, ref available, null);

                offset = headers.RepositoryOffset;
                List<RawRepository> repositories = ReadRepositories(
                    headers.SeidDataOffset, pData, data, ref offset, ref available, null, treeSize);

                offset = headers.SeidDataOffset;
                List<SEID> seids = ReadSeids(
                    pData, data, ref offset, ref available, null, treeSize);

                // A missing xlink root table gives an empty list rather than null, so ReadXlink
                // can still index into it.
                List<string> xlinkRoots = new List<string>();
                if (headers.XlinkRootsOffset != -1)
                {
                    offset = headers.XlinkRootsOffset;
                    xlinkRoots = ReadStrings(pData, data, ref offset, ref available, null);
                }

                List<ExtendedTransformerRule> rules = null;
                if (headers.TransformerRulesOffset != -1)
                {
                    offset = headers.TransformerRulesOffset;
                    rules = ReadTransformerRules(pData, ref offset);
                }

                Tables tables = new Tables(names, repositories, seids, xlinkRoots, revisionCache);

                // Node records start right after the 24 header bytes and are read depth first from
                // the root.
                offset = dataOffset + Headers.SIZE;
                WorkspaceTreeNode wkTree = ReadNode(pData, ref offset, tables);

                return new ReadLegacyWorkspaceTree.Result(wkTree, headers.LoadedChangesetId, rules);
            }
        }

        /// <summary>
        /// Reads the repository table at dataOffset of dataBuffer, reading more of the file into
        /// dataBuffer whenever the bytes held run out (a null file means they are all held).
        /// </summary>
        internal static unsafe List<RawRepository> ReadRepositories(
            int seidDataOffset,
            byte* pData,
            byte[] dataBuffer,
            ref int dataOffset,
            ref int actuallyRead,
            FileStream file,
            int fileLen)
        {
            // The table starts with an int entry count. Each entry is a raw RepId followed by the
            // name and server strings.
            EnsureAvailable(sizeof(int), dataBuffer, ref dataOffset, ref actuallyRead, file);
            int count = *(int*)(pData + dataOffset);
            dataOffset += sizeof(int);

            List<RawRepository> result = new List<RawRepository>(count);

            for (int i = 0; i < count; i++)
            {
                // RepId is copied as raw bytes, so its in-memory size and layout must match what
                // was written.
                EnsureAvailable(sizeof(RepId), dataBuffer, ref dataOffset, ref actuallyRead, file);
                RepId repId = *(RepId*)(pData + dataOffset);
                dataOffset += sizeof(RepId);

                RepositorySpec spec = new RepositorySpec();
                spec.Name = ReadString(pData, dataBuffer, ref dataOffset, ref actuallyRead, file);
                spec.Server = ReadString(pData, dataBuffer, ref dataOffset, ref actuallyRead, file);

                result.Add(new RawRepository(repId, spec));
            }

            return result;
        }

        /// <summary>
        /// Reads the owner table; each entry is the data of a user SEID.
        /// </summary>
        internal static unsafe List<SEID> ReadSeids(
            byte* pData,
            byte[] dataBuffer,
            ref int dataOffset,
            ref int actuallyRead,
            FileStream file,
            int fileLen)
        {
            List<SEID> result = new List<SEID>();

            foreach (string data in ReadStrings(
                pData, dataBuffer, ref dataOffset, ref actuallyRead, file))
            {
                // Each owner string becomes a SEID; ReadNode looks up the owner by index in this
                // list.
                result.Add(new SEID(data, false));
            }

            return result;
        }

        static unsafe List<string> ReadStrings(
            byte* pData,
            byte[] dataBuffer,
            ref int dataOffset,
            ref int actuallyRead,
            FileStream file)
        {
            // An int count, then that many length-prefixed strings; a count of 0 gives an empty
            // list.
            EnsureAvailable(sizeof(int), dataBuffer, ref dataOffset, ref actuallyRead, file);
            int count = *(int*)(pData + dataOffset);
            dataOffset += sizeof(int);

            List<string> result = new List<string>(count);

            for (int i = 0; i < count; i++)
                result.Add(ReadString(pData, dataBuffer, ref dataOffset, ref actuallyRead, file));

            return result;
        }

        /// <summary>
        /// A string is its length in bytes as a ushort, then its UTF-16LE bytes.
        /// </summary>
        static unsafe string ReadString(
            byte* pData,
            byte[] dataBuffer,
            ref int dataOffset,
            ref int actuallyRead,
            FileStream file)
        {
            EnsureAvailable(sizeof(ushort), dataBuffer, ref dataOffset, ref actuallyRead, file);
            // pData must be the pinned address of dataBuffer. The length is read through the
            // pointer, but the text is decoded from the array, and EnsureAvailable may move bytes
            // inside that array.
            int length = *(ushort*)(pData + dataOffset);
            dataOffset += sizeof(ushort);

            EnsureAvailable(length, dataBuffer, ref dataOffset, ref actuallyRead, file);
            // The length is in bytes, not characters. For example, "ab" is stored as length 4
            // followed by 4 bytes.
            string result = Encoding.Unicode.GetString(dataBuffer, dataOffset, length);
            dataOffset += length;

            return result;
        }

        /// <summary>
        /// Makes sure needed bytes are held from dataOffset on: the bytes not read yet move to the
        /// start of the buffer and the file fills the rest.
        /// </summary>
        static void EnsureAvailable(
            int needed,
            byte[] dataBuffer,
            ref int dataOffset,
            ref int actuallyRead,
            FileStream file)
        {
            // dataOffset and actuallyRead are the caller's ref values. After a refill they point
            // into the compacted buffer, so later reads go on from offset 0.
            if (actuallyRead - dataOffset >= needed)
                return;

            if (file == null)
                throw new EndOfStreamException("The workspace tree file is truncated.");

            // For example, with a 4096-byte buffer, actuallyRead 4096, dataOffset 4090 and needed
            // 8, the 6 unread bytes move to positions 0 to 5 and the file fills in from position
            // 6. needed must not exceed dataBuffer.Length, or the zero-length read that follows
            // ends in EndOfStreamException.
            int remaining = actuallyRead - dataOffset;
            Buffer.BlockCopy(dataBuffer, dataOffset, dataBuffer, 0, remaining);
            dataOffset = 0;
            actuallyRead = remaining;

            while (actuallyRead < needed)
            {
                int read = file.Read(
                    dataBuffer, actuallyRead, dataBuffer.Length - actuallyRead);

                if (read <= 0)
                    throw new EndOfStreamException("The workspace tree file is truncated.");

                actuallyRead += read;
            }
        }

        static void ReadFully(FileStream file, byte[] data, int length)
        {
            // FileStream.Read may return fewer bytes than asked for, so it loops until length
            // bytes are in.
            int total = 0;

            while (total < length)
            {
                int read = file.Read(data, total, length - total);

                if (read <= 0)
                    throw new EndOfStreamException("The workspace tree file is truncated.");

                total += read;
            }
        }

        /// <summary>
        /// Bundles the decoded tables so the recursive node readers can resolve indexes without
        /// long parameter lists.
        /// </summary>
        class Tables
        {
            internal readonly List<string> Names;
            internal readonly List<RawRepository> Repositories;
            internal readonly List<SEID> Seids;
            internal readonly List<string> XlinkRoots;
            internal readonly IWorkspaceRevisionInfoCache RevisionCache;

            internal Tables(
                List<string> names,
                List<RawRepository> repositories,
                List<SEID> seids,
                List<string> xlinkRoots,
                IWorkspaceRevisionInfoCache revisionCache)
            {
                Names = names;
                Repositories = repositories;
                Seids = seids;
                XlinkRoots = xlinkRoots;
                RevisionCache = revisionCache;
            }
        }

        static unsafe WorkspaceTreeNode ReadNode(byte* pData, ref int offset, Tables tables)
        {
            // The record's start offset is kept and stored on the node with SetFileIndex.
            int recordOffset = offset;
            RawWorkspaceTreeNode raw = *(RawWorkspaceTreeNode*)(pData + offset);
            offset += RawWorkspaceTreeNode.SIZE;

            string name = tables.Names[raw.NameIndex];
            RawRepository repository = tables.Repositories[raw.RepositoryIndex];
            RevisionInfo revInfo = BuildRevision(raw, repository, tables);

            WorkspaceTreeNode node;

            // A file is its 70-byte record, then 36 bytes of local info, then the mount id if it
            // is transformed. It has no children count.
            if (raw.Type == Codice.Utils.NodeType.FILE ||
                raw.Type == Codice.Utils.NodeType.FILE_MOUNT_POINT_LINK)
            {
                FileLocalInfo localInfo = ReadFileLocalInfo(pData, ref offset);

                node = raw.Type == Codice.Utils.NodeType.FILE ?
                    WorkspaceNodeBuilder.CreateStandardNode(
                        repository.Spec, revInfo, localInfo, name, raw.FsProtection) :
                    WorkspaceNodeBuilder.CreateTransformedNode(
                        repository.Spec, revInfo, localInfo, name, raw.FsProtection,
                        ReadMountPointId(pData, ref offset));

                WorkspaceTreeNode.Raw.SetFileIndex(node, recordOffset);
                return node;
            }

            // Directories and xlinks have an int children count right after the record, before
            // their own extra data.
            int childrenCount = *(int*)(pData + offset);
            offset += sizeof(int);

            if (raw.Type == Codice.Utils.NodeType.DIRECTORY)
            {
                node = WorkspaceNodeBuilder.CreateStandardNode(
                    repository.Spec, revInfo, null, name, raw.FsProtection);
            }
            else if (raw.Type == Codice.Utils.NodeType.DIRECTORY_MOUNT_POINT_LINK)
            {
                node = WorkspaceNodeBuilder.CreateTransformedNode(
                    repository.Spec, revInfo, null, name, raw.FsProtection,
                    ReadMountPointId(pData, ref offset));
            }
            else
            {
                // Any type other than the four checked above is read as an xlink. It is writable
                // only for WRITABLE_XLINK_MOUNT_POINT.
                ClientXlink xlink = ReadXlink(
                    pData, ref offset, raw.Type == Codice.Utils.NodeType.WRITABLE_XLINK_MOUNT_POINT,
                    name, repository.Spec, tables);

                node = WorkspaceNodeBuilder.CreateXlinkNode(
                    repository.Spec, revInfo, null, name, raw.FsProtection, xlink);
            }

            WorkspaceTreeNode.Raw.SetFileIndex(node, recordOffset);

            // Leaves with no children never get a child list.
            if (childrenCount == 0)
                return node;

            node.InitChildrenWithKnownSize(childrenCount);

            // Children follow their parent directly, each with its whole subtree. A directory
            // holding two files takes 70 + 4 + 2 × (70 + 36) = 286 bytes.
            for (int i = 0; i < childrenCount; i++)
                WorkspaceTreeNode.Raw.AddChild(node, ReadNode(pData, ref offset, tables));

            return node;
        }

        static unsafe RevisionInfo BuildRevision(
            RawWorkspaceTreeNode raw, RawRepository repository, Tables tables)
        {
            RevisionInfo cached;
            // On a cache hit, the cached RevisionInfo is reused and the raw fields are not
            // decoded. Without a cache or a repository spec, every node gets its own new
            // RevisionInfo.
            if (tables.RevisionCache != null && repository.Spec != null &&
                tables.RevisionCache.TryGet(repository.Spec, raw.RevisionId, out cached))
            {
                return cached;
            }

            RevisionInfo result = new RevisionInfo();
            result.Id = raw.RevisionId;
            result.RepId = repository.Id;
            result.ParentId = raw.RevisionParentId;
            result.ItemId = raw.RevisionItemId;
            result.Type = (EnumRevisionType)raw.RevisionType;
            result.Size = raw.RevisionSize;
            // The ticks become a DateTime with Kind Unspecified.
            result.UtcTimeStamp = new DateTime(raw.RevisionDateTimeUtcTicks);
            result.Changeset = raw.RevisionChangesetId;
            result.BranchId = raw.RevisionBranchId;
            result.Owner = tables.Seids[raw.RevisionSeidDataIndex];
            result.Hash = HashToString(raw.RevisionHash);

            // The instance returned by Add is the one the node keeps.
            if (tables.RevisionCache != null && repository.Spec != null)
                result = tables.RevisionCache.Add(repository.Spec, result);

            return result;
        }

        static unsafe FileLocalInfo ReadFileLocalInfo(byte* pData, ref int offset)
        {
            RawFileInfo raw = *(RawFileInfo*)(pData + offset);
            offset += RawFileInfo.SIZE;

            // The 36 bytes are consumed even when the ticks are -1 and null is returned.
            if (raw.DateTimeUtcTicks == -1)
                return null;

            return new FileLocalInfo(
                new DateTime(raw.DateTimeUtcTicks), raw.Size, HashToString(raw.Hash));
        }

        /// <summary>
        /// The hash is kept in 20 bytes: a 16-byte hash leaves the last four zero, and no hash
        /// leaves them all zero.
        /// </summary>
        static unsafe string HashToString(byte* hash)
        {
            // The length becomes 16 if the last non-zero byte is among the first 16, and 20 if any
            // of the last four bytes is non-zero. For example, 16 non-zero bytes followed by four
            // zeros encode as a 24-character Base64 string.
            int length = 0;
            for (int i = 0; i < 20; i++)
            {
                if (hash[i] != 0)
                    length = i < 16 ? 16 : 20;
            }

            if (length == 0)
                return string.Empty;

            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = hash[i];

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// The mount ids below the workspace root, outermost first.
        /// </summary>
        static unsafe MountPointId ReadMountPointId(byte* pData, ref int offset)
        {
            // An int count, then one 16-byte GUID per level. Each GUID wraps the id built so far,
            // and a count of 0 leaves WORKSPACE_ROOT. Two levels take 4 + 32 bytes.
            int count = *(int*)(pData + offset);
            offset += sizeof(int);

            MountPointId result = MountPointId.WORKSPACE_ROOT;

            for (int i = 0; i < count; i++)
            {
                result = MountPointId.BuildForXlink(*(Guid*)(pData + offset), result);
                offset += 16;
            }

            return result;
        }

        static unsafe ClientXlink ReadXlink(
            byte* pData, ref int offset, bool bWritable,
            string name, RepositorySpec repSpec, Tables tables)
        {
            // A read-only xlink ends after its 40-byte record. A writable one adds an int rule
            // count and 33 bytes per rule, so two rules take 40 + 4 + 66 bytes.
            RawXlinkInfo raw = *(RawXlinkInfo*)(pData + offset);
            offset += RawXlinkInfo.SIZE;

            ClientXlink xlink = new ClientXlink();
            xlink.Name = name;
            xlink.RepSpec = repSpec;
            xlink.Root = tables.XlinkRoots[raw.RootIndex];
            // The 16 fixed bytes are read as a Guid in its in-memory byte order.
            xlink.GUID = *(Guid*)raw.Guid;
            xlink.ChangesetGuid = *(Guid*)raw.ChangesetGuid;
            xlink.ChangesetId = raw.ChangesetId;
            xlink.RelativeRepository = raw.RelativeRepository;
            xlink.RelativeServer = raw.RelativeServer;
            xlink.Writable = bWritable;

            if (!bWritable)
                return xlink;

            int rulesCount = *(int*)(pData + offset);
            offset += sizeof(int);

            List<ExpansionRule> rules = new List<ExpansionRule>(rulesCount);

            for (int i = 0; i < rulesCount; i++)
            {
                RawXlinkExpansionRuleInfo rawRule =
                    *(RawXlinkExpansionRuleInfo*)(pData + offset);
                offset += RawXlinkExpansionRuleInfo.SIZE;

                ExpansionRule rule = new ExpansionRule();
                rule.Branch = *(Guid*)rawRule.BranchGuid;
                rule.TargetBranch = *(Guid*)rawRule.TargeBranchGuid;
                rule.bIsUserDefined = rawRule.IsUserDefined;
                rules.Add(rule);
            }

            xlink.ExpansionRules = rules;
            return xlink;
        }

        /// <summary>
        /// The top bit of a rule's transformation byte tells a GUID item id (16 bytes) from a
        /// numeric one (4 bytes); a move rule carries its destination after its path.
        /// </summary>
        static unsafe List<ExtendedTransformerRule> ReadTransformerRules(
            byte* pData, ref int offset)
        {
            int count = *(int*)(pData + offset);
            offset += sizeof(int);

            List<ExtendedTransformerRule> result = new List<ExtendedTransformerRule>(count);

            for (int i = 0; i < count; i++)
            {
                // For example, 0x82 sets the top bit, so the item id is a 16-byte GUID, and the
                // transformation value is 2.
                byte value = pData[offset];
                offset += 1;

                bool bIsRepoItem = (value & (1 << 7)) != 0;
                Transformations transformation = (Transformations)(value & 0x7F);

                // The mount id comes right after the transformation byte, before the item id.
                MountPointId mountId = ReadMountPointId(pData, ref offset);

                object itemId;
                if (bIsRepoItem)
                {
                    itemId = *(Guid*)(pData + offset);
                    offset += 16;
                }
                else
                {
                    // A numeric id is widened and boxed as a long, so code that compares item ids
                    // gets a long, not an int.
                    itemId = (long)*(int*)(pData + offset);
                    offset += 4;
                }

                string path = ReadInlineString(pData, ref offset);

                TransformerRule rule;
                switch (transformation)
                {
                    case Transformations.Delete:
                        rule = new TransformerDeleteRule(path);
                        break;
                    case Transformations.MakeRoot:
                        rule = new TransformerMakeRootRule(path);
                        break;
                    case Transformations.Move:
                        rule = new TransformerMoveRule(path, ReadInlineString(pData, ref offset));
                        break;
                    // An unknown transformation throws NotSupportedException and stops the whole
                    // read, since later offsets could not be found.
                    default:
                        throw new NotSupportedException(string.Format(
                            "Not supported transformation {0}", transformation));
                }

                result.Add(new ExtendedTransformerRule(mountId, itemId, rule));
            }

            return result;
        }

        static unsafe string ReadInlineString(byte* pData, ref int offset)
        {
            // The ushort counts bytes. The string takes length / 2 UTF-16 chars in memory byte
            // order, and the offset still skips all length bytes.
            int length = *(ushort*)(pData + offset);
            offset += sizeof(ushort);

            string result = new string((char*)(pData + offset), 0, length / 2);
            offset += length;

            return result;
        }
    }
}
