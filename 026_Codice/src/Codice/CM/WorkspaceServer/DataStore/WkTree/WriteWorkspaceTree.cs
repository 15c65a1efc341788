/*
 * Serializes a workspace tree into one binary file through a reusable byte buffer, which is
 * flushed to the FileStream whenever the next record would not fit. Write reserves Headers.SIZE
 * bytes at the start, writes the tree nodes, and then writes the trailing sections: transformer
 * rules, xlink roots, names, repositories and seid data. While nodes are written, they register
 * strings and repositories in the shared index objects, so each node stores only small integer
 * indexes and each distinct value is written once in a later section. Each section's absolute
 * offset is recorded as it starts, and the header holding those offsets is written last over the
 * reserved bytes.
 */
using TransformerRule = Codice.Client.Commands.TransformerRule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static partial class WriteWorkspaceTree
    {
        internal static void Write(
            WorkspaceTreeNode wkTree,
            long loadedChangesetId,
            IList<TransformerRule.ExtendedTransformerRule> rules,
            FileStream file,
            byte[] dataBuffer)
        {
            // Each index is filled while nodes are written and only serialized afterwards, so the
            // same instances must reach both passes; the capacities are only initial sizes.
            RepositoryIndex repositoryIndex = new RepositoryIndex(10);
            NameIndex nameIndex = new NameIndex(10000);
            ShortStringIndex seidDataIndex = new ShortStringIndex(100);
            ShortStringIndex xlinkRootIndex = new ShortStringIndex(10);

            // The header is reserved but not written yet, because its section offsets are known
            // only after everything else has been laid out.
            int dataOffset = Headers.SIZE;

            dataOffset = WriteTreeNodes(wkTree, dataBuffer, dataOffset,
                repositoryIndex, nameIndex, seidDataIndex, xlinkRootIndex, file);

            WriteNonTreeContent(dataBuffer, dataOffset, loadedChangesetId, rules,
                repositoryIndex, nameIndex, seidDataIndex, xlinkRootIndex, file);
        }

        /// <summary>
        /// Base64-decodes hashStr and copies every decoded byte to hashArray, so the destination
        /// must hold the whole decoded length; a null or empty hash zeroes the leading bytes
        /// instead.
        /// </summary>
        public static unsafe void ConvertHashToByteArray(string hashStr, byte* hashArray)
        {
            if (string.IsNullOrEmpty(hashStr))
            {
                *(long*)hashArray = 0;
                *(long*)(hashArray + 8) = 0;
                *(int*)(hashArray + 8) = 0;
                return;
            }

            byte[] hash = Convert.FromBase64String(hashStr);

            for (int i = 0; i < hash.Length; i++)
                hashArray[i] = hash[i];
        }

        /// <summary>
        /// Flushing only pays off when the buffer already holds data; with usedSize 0 it returns
        /// false even if neededSize exceeds maxSize. Example: used 4000, max 4096, need 100 gives
        /// 4100 &gt; 4096, so flush.
        /// </summary>
        public static bool NeedFlushDataToFile(int usedSize, int maxSize, int neededSize)
            { return usedSize > 0 && (usedSize + neededSize) > maxSize; }

        /// <summary>
        /// Appends a fixed-size xlink record and, for writable xlinks only, a rule count followed
        /// by one fixed-size record per expansion rule.
        /// </summary>
        public static unsafe void WriteXlink(
            ClientXlink xlink, byte* dataPtr, byte[] dataBuffer,
            ref int dataOffset,
            ShortStringIndex xlinkRootIndex, FileStream file)
        {
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length, RawXlinkInfo.SIZE))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            RawXlinkInfo rawXlinkInfo = new RawXlinkInfo();
            // The root is stored as an index into xlinkRootIndex; the root strings themselves are
            // written later in the section at XlinkRootsOffset.
            rawXlinkInfo.RootIndex = xlinkRootIndex.GetIndex(xlink.Root);
            CopyGuidToPtr(xlink.GUID, rawXlinkInfo.Guid);
            CopyGuidToPtr(xlink.ChangesetGuid, rawXlinkInfo.ChangesetGuid);
            // The changeset id is narrowed to 4 bytes to fit the raw record.
            rawXlinkInfo.ChangesetId = (int)xlink.ChangesetId;
            rawXlinkInfo.RelativeRepository = xlink.RelativeRepository;
            rawXlinkInfo.RelativeServer = xlink.RelativeServer;
            RawXlinkInfo* pointerXlinkInfo = (RawXlinkInfo*)(dataPtr + dataOffset);
            *pointerXlinkInfo = rawXlinkInfo;
            dataOffset += RawXlinkInfo.SIZE;

            // Read-only xlinks end here, so readers must check the node type to know whether a
            // rule block follows.
            if (!xlink.Writable)
                return;

            // A null rule list is written as a count of zero rather than being skipped, so
            // writable xlinks always carry the 4-byte count.
            int xlinkExpansionRulesSize = xlink.ExpansionRules == null ? 0 : xlink.ExpansionRules.Count;

            // The whole rule block is checked at once: the count plus every rule record must fit,
            // so the loop below needs no further flush checks.
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                xlinkExpansionRulesSize * RawXlinkExpansionRuleInfo.SIZE + 4))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            int* pointerRulesCount = (int*)(dataPtr + dataOffset);
            *pointerRulesCount = xlinkExpansionRulesSize;
            dataOffset += 4;

            for (int i = 0; i < xlinkExpansionRulesSize; i++)
            {
                ExpansionRule expansionRule = xlink.ExpansionRules[i];

                RawXlinkExpansionRuleInfo xlinkExpansionRuleInfo = new RawXlinkExpansionRuleInfo();
                CopyGuidToPtr(expansionRule.Branch, xlinkExpansionRuleInfo.BranchGuid);
                CopyGuidToPtr(expansionRule.TargetBranch, xlinkExpansionRuleInfo.TargeBranchGuid);
                xlinkExpansionRuleInfo.IsUserDefined = expansionRule.bIsUserDefined;

                RawXlinkExpansionRuleInfo* pointerXlinkExpansionRuleInfo = (RawXlinkExpansionRuleInfo*)(dataPtr + dataOffset);
                *pointerXlinkExpansionRuleInfo = xlinkExpansionRuleInfo;
                dataOffset += RawXlinkExpansionRuleInfo.SIZE;
            }
        }

        /// <summary>
        /// Writes one fixed-size RawFileInfo at dataOffset without a flush check, so the caller
        /// must already have left room for RawFileInfo.SIZE bytes.
        /// </summary>
        public static unsafe void WriteFileLocalInfo(
            FileLocalInfo fileInfo, byte* dataPtr, ref int dataOffset)
        {
            RawFileInfo rawFileInfo = new RawFileInfo();

            if (fileInfo == null)
            {
                // A tick value of -1 marks a missing local info; Size and Hash keep their default
                // values.
                rawFileInfo.DateTimeUtcTicks = -1;
            }
            else
            {
                rawFileInfo.DateTimeUtcTicks = fileInfo.UtcTimestamp.Ticks;
                rawFileInfo.Size = fileInfo.Size;
                ConvertHashToByteArray(fileInfo.Hash, rawFileInfo.Hash);
            }

            RawFileInfo* pointerFileInfo = (RawFileInfo*)(dataPtr + dataOffset);
            *pointerFileInfo = rawFileInfo;
            dataOffset += RawFileInfo.SIZE;
        }

        /// <summary>
        /// Appends the sections that follow the tree in a fixed order, recording each start as
        /// file.Position plus dataOffset, which is the absolute file position of bytes still
        /// sitting unflushed in the buffer. The caller must pass the offset that WriteTreeNodes
        /// returned, with the reserved header area still at the start of the file or buffer.
        /// </summary>
        public unsafe static void WriteNonTreeContent(
            byte[] dataBuffer,
            int dataOffset,
            long loadedChangesetId,
            IList<TransformerRule.ExtendedTransformerRule> rules,
            RepositoryIndex repositoryIndex,
            NameIndex nameIndex,
            ShortStringIndex seidDataIndex,
            ShortStringIndex xlinkRootIndex,
            FileStream file)
        {
            Headers headers = BuildHeadersToWrite();
            headers.LoadedChangesetId = (int)loadedChangesetId;

            // A value of -1 means the section is absent; the names, repository and seid sections
            // are always written, even when empty.
            headers.TransformerRulesOffset = -1;
            if (rules != null && rules.Count > 0)
            {
                headers.TransformerRulesOffset = dataOffset + (int)file.Position;
                dataOffset = WriteTransformerRules(rules, dataBuffer, dataOffset, file);
            }

            headers.XlinkRootsOffset = -1;
            if (xlinkRootIndex.Values.Count > 0)
            {
                headers.XlinkRootsOffset = dataOffset + (int)file.Position;
                dataOffset = WriteStringIndex(xlinkRootIndex.Values, dataBuffer, dataOffset, file);
            }

            headers.NamesOffset = dataOffset + (int)file.Position;
            dataOffset = WriteStringIndex(nameIndex.Names, dataBuffer, dataOffset, file);

            headers.RepositoryOffset = dataOffset + (int)file.Position;
            dataOffset = WriteRepositoryIndex(repositoryIndex.Values, dataBuffer, dataOffset, file);

            headers.SeidDataOffset = dataOffset + (int)file.Position;
            dataOffset = WriteStringIndex(seidDataIndex.Values, dataBuffer, dataOffset, file);

            // If anything has been flushed, the reserved header bytes are already on disk as
            // filler: flush the rest, rewind and overwrite just those Headers.SIZE bytes.
            if (file.Position != 0)
            {
                if (dataOffset > 0)
                    file.Write(dataBuffer, 0, dataOffset);
                // Setting the offset to Headers.SIZE makes the final Write emit only the header
                // that WriteHeaders puts at the start of the buffer.
                dataOffset = Headers.SIZE;
                file.Position = 0;
            }

            // In the no-flush case the whole file is still in the buffer, so the header fills its
            // first bytes and a single Write emits everything.
            WriteHeaders(ref headers, dataBuffer);

            file.Write(dataBuffer, 0, dataOffset);
        }

        /// <summary>
        /// Layout: a 4-byte rule count, then for each rule a flag byte, the mount point id chain,
        /// the item id (16-byte Guid or 4-byte int), the path string and, for Move rules only, the
        /// destination string. Returns the new buffer offset.
        /// </summary>
        static unsafe int WriteTransformerRules(
            IList<TransformerRule.ExtendedTransformerRule> rules,
            byte[] dataBuffer, int dataOffset,
            FileStream file)
        {
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length, 4))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            fixed (byte* dataPtr = dataBuffer)
            {
                int* pointerRulesCount = (int*)(dataPtr + dataOffset);
                *pointerRulesCount = rules.Count;
                dataOffset += 4;

                foreach (TransformerRule.ExtendedTransformerRule rule in rules)
                {
                    // Reserves room for the path bytes plus the fixed fields that precede them, so
                    // most rules avoid a flush halfway through.
                    if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                        rule.Rule.Path.Length * 2 + 35))
                    {
                        file.Write(dataBuffer, 0, dataOffset);
                        dataOffset = 0;
                    }

                    // The high bit of the flag byte tells readers whether a 16-byte Guid or a
                    // 4-byte int id follows; the lower bits hold the transformation value.
                    // Example: transformation 2 with a Guid id gives 0x82.
                    bool isRepoItem = rule.ItemId is Guid;
                    byte val = (byte)rule.Rule.Transformation;
                    if (isRepoItem)
                        val |= (1 << 7);

                    dataPtr[dataOffset] = val;
                    dataOffset += 1;

                    // WriteMountPointId runs its own flush check, which is why the room for the
                    // path is checked again below.
                    WriteMountPointId(rule.MountId, dataPtr, dataBuffer, ref dataOffset, file);

                    // The 18 bytes cover the largest item id (16) plus the string length prefix
                    // (2).
                    if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                        rule.Rule.Path.Length * 2 + 18))
                    {
                        file.Write(dataBuffer, 0, dataOffset);
                        dataOffset = 0;
                    }

                    if (isRepoItem)
                    {
                        CopyGuidToPtr((Guid)rule.ItemId, dataPtr + dataOffset);
                        dataOffset += 16;
                    }
                    else
                    {
                        *(int*)(dataPtr + dataOffset) = (int)(long)rule.ItemId;
                        dataOffset += 4;
                    }

                    WriteString(rule.Rule.Path, dataPtr, dataBuffer.Length, ref dataOffset);

                    if (rule.Rule.Transformation != TransformerRule.Transformations.Move)
                        continue;

                    TransformerRule.TransformerMoveRule moveRule =
                        (TransformerRule.TransformerMoveRule)rule.Rule;

                    if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                        moveRule.Destination.Length * 2 + 2))
                    {
                        file.Write(dataBuffer, 0, dataOffset);
                        dataOffset = 0;
                    }

                    WriteString(moveRule.Destination, dataPtr, dataBuffer.Length, ref dataOffset);
                }
            }

            return dataOffset;
        }

        /// <summary>
        /// Writes a 4-byte count followed by each string, length-prefixed, in list order, so a
        /// string's position matches the index that was handed out for it.
        /// </summary>
        internal unsafe static int WriteStringIndex(
            List<string> stringIndexValues, byte[] dataBuffer, int dataOffset, FileStream file)
        {
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length, 4))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            fixed (byte* dataPtr = dataBuffer)
            {
                int* pointerStringCount = (int*)(dataPtr + dataOffset);
                *pointerStringCount = stringIndexValues.Count;
                dataOffset += 4;

                foreach (string str in stringIndexValues)
                {
                    // Each string needs its UTF-16 bytes (2 per char) plus its 2-byte length
                    // prefix.
                    if (NeedFlushDataToFile(dataOffset, dataBuffer.Length, str.Length * 2 + 2))
                    {
                        file.Write(dataBuffer, 0, dataOffset);
                        dataOffset = 0;
                    }

                    WriteString(str, dataPtr, dataBuffer.Length, ref dataOffset);
                }
            }

            return dataOffset;
        }

        /// <summary>
        /// Writes a 4-byte count, then for each repository an 8-byte RepId followed by its name and
        /// server strings, in the order that the RepositoryIndex assigned the indexes.
        /// </summary>
        internal unsafe static int WriteRepositoryIndex(
            List<RawRepository> repositoryIndexValues,
            byte[] dataBuffer, int dataOffset, FileStream file)
        {
            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length, 4))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            fixed (byte* dataPtr = dataBuffer)
            {
                int* pointerRepsCount = (int*)(dataPtr + dataOffset);
                *pointerRepsCount = repositoryIndexValues.Count;
                dataOffset += 4;

                foreach (RawRepository rawRepository in repositoryIndexValues)
                {
                    if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                        (rawRepository.Spec.Name.Length + rawRepository.Spec.Server.Length) * 2 + 6 + 6))
                    {
                        file.Write(dataBuffer, 0, dataOffset);
                        dataOffset = 0;
                    }

                    // The RepId struct is copied raw, and the offset advances by 8 bytes.
                    RepId* pointerRep = (RepId*)(dataPtr + dataOffset);
                    *pointerRep = rawRepository.Id;
                    dataOffset += 8;

                    WriteString(rawRepository.Spec.Name, dataPtr, dataBuffer.Length, ref dataOffset);
                    WriteString(rawRepository.Spec.Server, dataPtr, dataBuffer.Length, ref dataOffset);
                }
            }

            return dataOffset;
        }

        /// <summary>
        /// Copies the header struct into the start of the buffer only; the caller decides when
        /// those bytes are written to the file.
        /// </summary>
        internal unsafe static void WriteHeaders(ref Headers headers, byte[] dataBuffer)
        {
            fixed (byte* dataPtr = dataBuffer)
            {
                Headers* pointerHeader = (Headers*)dataPtr;
                *pointerHeader = headers;
            }
        }

        /// <summary>
        /// Writes one node: the fixed raw record, then a tail that depends on the node type. The
        /// raw record, file info and children count are written without flush checks, so the caller
        /// must leave room for them.
        /// </summary>
        static unsafe void WriteNode(
            WorkspaceTreeNode wkNode, byte* dataPtr, byte[] dataBuffer, ref int dataOffset,
            RepositoryIndex repositoryIndex,
            NameIndex nameIndex,
            ShortStringIndex seidDataIndex,
            ShortStringIndex xlinkRootIndex,
            FileStream file)
        {
            MountPointId mountId =
                TransformedWorkspaceTreeNode.GetTransformedMountId(wkNode);
            // A node with a transformed mount id is never treated as an xlink, so GetNodeType sees
            // at most one of the two.
            ClientXlink xlink =
                mountId == null ?
                    XlinkWorkspaceTreeNode.GetXlink(wkNode) : null;

            RawWorkspaceTreeNode rawNode = BuildRawWorkspaceTreeNode(
                wkNode, GetNodeType(mountId, xlink, wkNode.RevInfo.Type),
                repositoryIndex.GetRepositoryIndex(wkNode.RepSpec, wkNode.RevInfo.RepId),
                nameIndex.GetIndex(wkNode.Name),
                seidDataIndex.GetIndex(wkNode.RevInfo.Owner.Data));

            // The node's absolute position in the file is file.Position plus the unflushed bytes;
            // it is stored back on the node so other records can refer to it.
            int offsetToHere = (int)file.Position + dataOffset;
            WorkspaceTreeNode.Raw.SetFileIndex(wkNode, offsetToHere);

            RawWorkspaceTreeNode* pointerData = (RawWorkspaceTreeNode*)(dataPtr + dataOffset);
            *pointerData = rawNode;
            dataOffset += RawWorkspaceTreeNode.SIZE;

            // File-like tails: FILE gets local info only; FILE_MOUNT_POINT_LINK also gets its
            // mount point id chain.
            if (rawNode.Type == Codice.Utils.NodeType.FILE ||
                rawNode.Type == Codice.Utils.NodeType.FILE_MOUNT_POINT_LINK)
            {
                WriteFileLocalInfo(wkNode.LocalInfo, dataPtr, ref dataOffset);

                if (rawNode.Type == Codice.Utils.NodeType.FILE)
                    return;

                WriteMountPointId(mountId, dataPtr, dataBuffer, ref dataOffset, file);
            }
            else
            {
                // Directory-like tails start with the children count (0 when Children is null).
                // Plain directories stop there, mount-point links add a mount id, and xlink types
                // add the xlink record.
                int* pointerChildrenCount = (int*)(dataPtr + dataOffset);
                *pointerChildrenCount =
                    wkNode.Children == null ? 0 : wkNode.ChildrenCount;
                dataOffset += 4;

                if (rawNode.Type == Codice.Utils.NodeType.DIRECTORY)
                    return;

                if (rawNode.Type == Codice.Utils.NodeType.DIRECTORY_MOUNT_POINT_LINK)
                    WriteMountPointId(mountId, dataPtr, dataBuffer, ref dataOffset, file);
                else
                    WriteXlink(xlink, dataPtr, dataBuffer, ref dataOffset, xlinkRootIndex, file);
            }
        }

        /// <summary>
        /// Builds the fixed-size node record from the node's revision info and the already resolved
        /// indexes; ids and changesets are narrowed to 4 bytes and the revision type to 1.
        /// </summary>
        internal static unsafe RawWorkspaceTreeNode BuildRawWorkspaceTreeNode(
            WorkspaceTreeNode wkNode, byte nodeType,
            ushort repositoryIndex,
            int nameIndex,
            ushort seidDataIndex)
        {
            RawWorkspaceTreeNode rawNode = new RawWorkspaceTreeNode();
            rawNode.Type = nodeType;
            rawNode.NameIndex = nameIndex;
            rawNode.FsProtection = wkNode.ItemFsProtection;

            rawNode.RepositoryIndex = repositoryIndex;
            rawNode.RevisionId = (int)wkNode.RevInfo.Id;
            rawNode.RevisionParentId = (int)wkNode.RevInfo.ParentId;
            rawNode.RevisionItemId = (int)wkNode.RevInfo.ItemId;
            rawNode.RevisionType = (byte)wkNode.RevInfo.Type;
            rawNode.RevisionSize = wkNode.RevInfo.Size;
            rawNode.RevisionDateTimeUtcTicks = wkNode.RevInfo.UtcTimeStamp.Ticks;
            rawNode.RevisionChangesetId = (int)wkNode.RevInfo.Changeset;
            rawNode.RevisionBranchId = (int)wkNode.RevInfo.BranchId;
            rawNode.RevisionSeidDataIndex = seidDataIndex;
            ConvertHashToByteArray(wkNode.RevInfo.Hash, rawNode.RevisionHash);
            return rawNode;
        }

        /// <summary>
        /// Creates the header with the three fixed 8-byte test values and VERSION; the offsets and
        /// the loaded changeset are filled in by WriteNonTreeContent.
        /// </summary>
        internal static Headers BuildHeadersToWrite()
        {
            return new Headers
                {
                    TestHeaderFrom0To8Bytes = 7163384721214033943L,
                    TestHeaderFrom9To16Bytes = 8388929711526597408L,
                    TestHeaderFrom17To24Bytes = 7308332182666569074L,
                    Version = VERSION
                };
        }

        /// <summary>
        /// Treats two repository specs as equal when their Name and Server match. Hashing by Name
        /// alone stays consistent with that, because equal specs always share a name.
        /// </summary>
        class IndexEqualityComparer : IEqualityComparer<RepositorySpec>
        {
            bool IEqualityComparer<RepositorySpec>.Equals(RepositorySpec x, RepositorySpec y)
            {
                if ((object)x == (object)y)
                    return true;

                return x.Name == y.Name && x.Server == y.Server;
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Writes the mount point chain as a 4-byte count followed by 16 bytes per id. The root
        /// entry (the one with no parent) contributes no id, and the stack reverses the walk so ids
        /// come out from the root side inward.
        /// </summary>
        static unsafe void WriteMountPointId(
            MountPointId mountId,
            byte* dataPtr, byte[] dataBuffer,
            ref int dataOffset, FileStream file)
        {
            Stack<Guid> guids = new Stack<Guid>();
            // Example: a chain C→B→A where A has no parent pushes C and then B, writes a count of
            // 2, pops B and then C, and uses 4 + 32 = 36 bytes.
            for (; mountId.Parent != null; mountId = mountId.Parent)
            {
                guids.Push(mountId.Id);
            }

            if (NeedFlushDataToFile(dataOffset, dataBuffer.Length,
                guids.Count * 16 + 4))
            {
                file.Write(dataBuffer, 0, dataOffset);
                dataOffset = 0;
            }

            int* pointerMountIdCount = (int*)(dataPtr + dataOffset);
            *pointerMountIdCount = guids.Count;
            dataOffset += 4;

            long* guidPtr = (long*)(dataPtr + dataOffset);

            while (guids.Count > 0)
            {
                Guid nextId = guids.Pop();
                // Each Guid is copied as two 8-byte words in its in-memory byte order, as
                // CopyGuidToPtr does.
                long* nextIdPtr = (long*)&nextId;
                *guidPtr++ = *nextIdPtr++;
                *guidPtr++ = *nextIdPtr;
                dataOffset += 16;
            }
        }

        /// <summary>
        /// Copies the 16 in-memory bytes of guid to ptr as two longs; ptr must have 16 writable
        /// bytes.
        /// </summary>
        static unsafe void CopyGuidToPtr(Guid guid, byte* ptr)
        {
            long* guidPtr = (long*)ptr;
            long* arrayPtr = (long*)&guid;
            *guidPtr++ = *arrayPtr++;
            *guidPtr = *arrayPtr;
        }

        /// <summary>
        /// Precedence: an xlink decides the type first (by writability), then a mount id (dir or
        /// file link), and otherwise the revision type alone.
        /// </summary>
        internal static byte GetNodeType(
            MountPointId mountId, ClientXlink xlink, EnumRevisionType type)
        {
            if (xlink != null)
                return xlink.Writable ?
                    Codice.Utils.NodeType.WRITABLE_XLINK_MOUNT_POINT :
                    Codice.Utils.NodeType.READ_ONLY_XLINK_MOUNT_POINT;

            bool isDir = type == EnumRevisionType.enDirectory;

            if (mountId != null)
                return isDir ?
                    Codice.Utils.NodeType.DIRECTORY_MOUNT_POINT_LINK :
                    Codice.Utils.NodeType.FILE_MOUNT_POINT_LINK;

            return isDir ? Codice.Utils.NodeType.DIRECTORY : Codice.Utils.NodeType.FILE;
        }

        /// <summary>
        /// Writes a 2-byte prefix holding the byte count (chars × 2), then the UTF-16LE bytes.
        /// Example: "abc" gives a prefix of 6 and 6 data bytes, 8 bytes in all. The caller must
        /// have checked the room.
        /// </summary>
        static unsafe void WriteString(
            string str, byte* dataPtr, int dataLength, ref int dataOffset)
        {
            ushort* pointerLength = (ushort*)(dataPtr + dataOffset);
            *pointerLength = (ushort)(str.Length * 2);

            dataOffset += 2;
            fixed (char* chars = str)
            {
                byte* bytes = dataPtr + dataOffset;
                // GetBytes returns how many bytes it wrote, and that count advances the offset;
                // the last argument is the space left in the buffer.
                dataOffset += Encoding.Unicode.GetBytes(
                    chars, str.Length, bytes, dataLength - dataOffset);
            }
        }

        /// <summary>
        /// Hands out ushort indexes in first-seen order and keeps the values in that same order, so
        /// Values[i] is the string with index i. Example: "a"→0, "b"→1, "a"→0 again.
        /// </summary>
        public class ShortStringIndex
        {
            internal readonly List<string> Values;
            readonly Dictionary<string, ushort> mIndex;

            public ShortStringIndex(int initialCapacity)
            {
                mIndex = new Dictionary<string, ushort>(initialCapacity);
                Values = new List<string>(initialCapacity);
            }

            public ushort GetIndex(string field)
            {
                ushort index;
                if (mIndex.TryGetValue(field, out index))
                    return index;
                index = (ushort)mIndex.Count;
                mIndex.Add(field, index);
                Values.Add(field);
                return index;
            }
        }

        /// <summary>
        /// Same scheme as ShortStringIndex but with int indexes, for the much larger set of node
        /// names.
        /// </summary>
        public class NameIndex
        {
            internal readonly List<string> Names;
            readonly Dictionary<string, int> mIndex;

            public NameIndex(int initialCapacity)
            {
                mIndex = new Dictionary<string, int>(initialCapacity);
                Names = new List<string>(initialCapacity);
            }

            public int GetIndex(string field)
            {
                int index;
                if (mIndex.TryGetValue(field, out index))
                    return index;

                index = mIndex.Count;
                mIndex.Add(field, index);
                Names.Add(field);
                return index; 
            }
        }

        /// <summary>
        /// Assigns ushort indexes per repository spec (matched by name and server) in first-seen
        /// order; only the RepId from the first call for a spec is kept in Values.
        /// </summary>
        public class RepositoryIndex
        {
            internal readonly List<RawRepository> Values;
            readonly Dictionary<RepositorySpec, ushort> mIndex;

            static readonly IndexEqualityComparer EQUALITY_COMPARER = new IndexEqualityComparer();

            public RepositoryIndex(int initialCapacity)
            {
                mIndex = new Dictionary<RepositorySpec, ushort>(
                    initialCapacity, EQUALITY_COMPARER);
                Values = new List<RawRepository>(initialCapacity);
            }

            public ushort GetRepositoryIndex(RepositorySpec repSpec, RepId repId)
            {
                ushort index;
                if (mIndex.TryGetValue(repSpec, out index))
                    return index;

                index = (ushort)mIndex.Count;

                // The comparer keys by name and server, so a later spec with the same values but
                // another instance still maps to this index.
                mIndex[repSpec] = index;

                Values.Add(new RawRepository(repId, repSpec));

                return index;
            }
        }

        public const byte VERSION = 9;
        /// <summary>
        /// Equals the three 8-byte test values at the start of Headers (3 × 8 = 24).
        /// </summary>
        public const int TREE_HEADER_SIZE = 24;

        /// <summary>
        /// Pack = 1 keeps the fields byte-adjacent, so the struct can be copied raw to and from the
        /// buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Headers
        {
            /// <summary>
            /// 24 test bytes + 1 version byte + 6 ints of 4 bytes = 49.
            /// </summary>
            public const int SIZE = 49;

            [MarshalAs(UnmanagedType.U8)]
            internal long TestHeaderFrom0To8Bytes;

            [MarshalAs(UnmanagedType.U8)]
            internal long TestHeaderFrom9To16Bytes;

            [MarshalAs(UnmanagedType.U8)]
            internal long TestHeaderFrom17To24Bytes;

            internal byte Version;
            internal int LoadedChangesetId;

            internal int SeidDataOffset;
            internal int RepositoryOffset;
            internal int NamesOffset;
            internal int XlinkRootsOffset;
            internal int TransformerRulesOffset;

            /// <summary>
            /// Position of LoadedChangesetId: after the 24 test bytes and the 1-byte Version.
            /// </summary>
            internal const int LoadedChangesetIdOffset = 25;
        }
    }
}
