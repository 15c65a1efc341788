/*
 * Reads and writes a workspace's changed-items tree in a versioned binary format, and saves it
 * either to a temporary file or to a fixed workspace config file. A stream starts with a header
 * string and a format version byte, then a table of distinct revision owners, then the nodes in
 * pre-order, each followed by its children count and children. The version is turned into an
 * Options flag set that both the reader and the writer consult, so each optional field is written
 * and read under the same condition. While reading, moved nodes are grouped by mount point, and
 * their references are resolved only once the whole tree is in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using NodeType = Codice.CM.WorkspaceServer.DataStore.NodeType;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Tree.Partial;
using Codice.CM.WorkspaceServer.DataStore;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public static class TreeChangedDataStore
    {
        /// <summary>
        /// Opens the changes file and reads the tree from it. Returns null when the file can't be
        /// opened or its header doesn't match. Any read failure is rethrown as the exception built
        /// by OpenFileForReading.HandleReadingException, and the reader is closed in every case.
        /// </summary>
        internal static TreeChangedNode GetChangedTree(
            WorkspaceInfo wkInfo,
            string wkChangesFile,
            LocalItemIdSequencer localItemIdSequencer)
        {
            int start = Environment.TickCount;

            FileStream file = OpenFileForReading.Open(wkChangesFile);

            if (file == null)
                return null;

            PlasticBinaryReader reader = new PlasticBinaryReader(file);

            try
            {
                TreeChangedNode result = ReadChangedTree(
                    wkInfo,
                    localItemIdSequencer,
                    reader);
                mLog.DebugFormat(
                    "Read chgTree for '{0}' in {1} ms",
                    wkInfo.ClientPath,
                    Environment.TickCount - start);
                return result;
            }
            catch (Exception ex)
            {
                throw OpenFileForReading.HandleReadingException(
                    ex,
                    wkInfo.ClientPath,
                    "changed tree");
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Writes a tree using a version byte chosen by the caller, so files in an older format can
        /// be produced; the file is overwritten if it exists.
        /// </summary>
        public static void SaveChangedTreeUsingVersionForTesting(
            string filePath,
            TreeChangedNode chgTree,
            byte version)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                TreeChangedDataStore.SerializeChangedTreeUsingVersion(
                    new PlasticBinaryWriter(fs), chgTree, version);
            }
        }

        /// <summary>
        /// Reads one complete tree from the reader's current position, and returns null without
        /// reading further when the header string differs. The version byte selects which optional
        /// fields each node carries. The owner table must be read before any node because each
        /// revision info is read against it.
        /// </summary>
        public static TreeChangedNode ReadChangedTree(
            WorkspaceInfo wkInfo,
            LocalItemIdSequencer localItemIdSequencer,
            PlasticBinaryReader chgTreeReader)
        {
            string header = chgTreeReader.ReadString();

            if (header != TREE_HEADER)
                return null;

            byte treeVersion = chgTreeReader.ReadByte();
            // Throws for a version newer than this code supports; older versions are accepted.
            CheckIsValidVersion(wkInfo, treeVersion);

            IList seids = SeidDataStore.ReadSeids(chgTreeReader);

            MovedReferencesBuilders movedRefsBuilders = new MovedReferencesBuilders();

            Options fileOptions = GetOptionsFromVersion(treeVersion);

            // The root starts on the workspace root mount point; deeper nodes inherit it or
            // replace it as xlinks and transformed nodes are met.
            TreeChangedNode result = ReadChangedNode(
                chgTreeReader,
                MountPointId.WORKSPACE_ROOT,
                seids,
                movedRefsBuilders,
                fileOptions,
                localItemIdSequencer);

            // Runs after the whole tree is read, so that both the source and the destination of
            // every move have been registered.
            movedRefsBuilders.ResolveMoveReferences();
            return result;
        }

        /// <summary>
        /// Serializes the tree to a fresh temporary file for the workspace and returns its path. A
        /// null root writes nothing, resets the item id sequencer and returns null.
        /// </summary>
        internal static string SaveChangedTreeOnTmpFile(
            WorkspaceInfo wkInfo,
            TreeChangedNode root,
            LocalItemIdSequencer localItemIdSequencer)
        {
            int start = Environment.TickCount;

            if (root == null)
            {
                localItemIdSequencer.Reset();
                return null;
            }

            string tmpFile = WorkspaceSecureCopy.GetTmpFile(wkInfo);

            FileStream fs = new FileStream(tmpFile, FileMode.Create, FileAccess.Write, FileShare.Write);

            try
            {
                TreeChangedDataStore.SerializeChangedTree(
                    new PlasticBinaryWriter(fs), root);

                // Closing before returning makes sure the data is flushed and the file released
                // before the caller uses the path.
                fs.Close();

                return tmpFile;
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Error writting changes tree for {0}. {1}",
                    wkInfo.ClientPath, ex.Message);

                // On failure the partial file is closed and deleted so no truncated tree is left
                // behind, and the exception is rethrown unchanged.
                fs.Close();
                File.Delete(tmpFile);

                throw;
            }
            finally
            {
                mLog.DebugFormat("SaveChangedTree on tmp file {0} ms", Environment.TickCount - start);
            }
        }

        /// <summary>
        /// Writes with the newest format version, 8.
        /// </summary>
        public static void SerializeChangedTree(
            PlasticBinaryWriter writer, TreeChangedNode root)
        {
            SerializeChangedTreeUsingVersion(writer, root, REPLACED_FS_PROTECTION_UPGRADE);
        }

        /// <summary>
        /// Writes the tree straight into the workspace's changes file in its configuration folder,
        /// opening it with an 80 KB buffer. A null root empties the file to zero length and resets
        /// the item id sequencer instead of writing a tree.
        /// </summary>
        internal static void SaveChangedTreeForDynamicWk(
            WorkspaceInfo wkInfo,
            TreeChangedNode root,
            LocalItemIdSequencer localItemIdSequencer)
        {
            int startTime = Environment.TickCount;

            string wkFileName = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, "plastic.changes");

            FileStream fs = new FileStream(
                wkFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write, bufferSize: 80 * 1024);

            try
            {
                if (root == null)
                {
                    fs.SetLength(0);
                    localItemIdSequencer.Reset();
                    return;
                }

                TreeChangedDataStore.SerializeChangedTree(
                    new PlasticBinaryWriter(fs), root);
            }
            finally
            {
                // The stream is closed and the elapsed time logged whether writing succeeded or
                // threw.
                fs.Close();

                mLog.DebugFormat("SaveChangedTree for dynamic wk in {0} ms",
                    Environment.TickCount - startTime);
            }
        }

        /// <summary>
        /// Writes the header, the version, the distinct owner table and then the nodes. The owners
        /// are collected by a full walk first because the table must come before every node that
        /// refers to it.
        /// </summary>
        static void SerializeChangedTreeUsingVersion(
            PlasticBinaryWriter writer,
            TreeChangedNode root,
            byte version)
        {
            writer.WriteString(TREE_HEADER);

            writer.WriteByte(version);

            List<SEID> seidList = new List<SEID>();

            WalkTree(root, seidList);

            SeidDataStore.WriteSeids(writer, seidList);

            TreeChangedDataStore.Options options = GetOptionsFromVersion(version);

            WriteChangedNode(
                writer, root, seidList, options);

            writer.Flush();
        }

        /// <summary>
        /// When the file version is above 8, logs the mismatch, writes an external log entry and
        /// throws CmClientException. Version 8 passes silently; any lower version is only logged at
        /// info level and is then read with that version's options.
        /// </summary>
        static void CheckIsValidVersion(WorkspaceInfo wkInfo, byte fileVersion)
        {
            if (fileVersion > REPLACED_FS_PROTECTION_UPGRADE)
            {
                mLog.ErrorFormat(
                    "Newer changed tree version for workspace '{0}': {1} (current: {2})",
                    wkInfo.ClientPath, fileVersion, CURRENT_VERSION);

                WriteExternalLogFile.WriteWorkspaceVersionMismatch(
                    wkInfo, fileVersion, CURRENT_VERSION);

                throw new CmClientException(
                    "NEWER_WORKSPACE_VERSION", wkInfo.ClientPath);
            }

            if (fileVersion == CURRENT_VERSION)
                return;

            mLog.InfoFormat(
                "Old changed tree version for workspace '{0}': {1} (current: {2})",
                wkInfo.ClientPath, fileVersion, CURRENT_VERSION);
        }

        /// <summary>
        /// Reads one node and, recursively, its whole subtree, in the same field order
        /// WriteChangedNode uses. Fields missing from older versions get the placeholders -1 for
        /// the item protection and -2 for the replaced protection. A node whose status is Added
        /// passes its item id to the sequencer. The mount id handed to children changes under
        /// xlinks and transformed nodes, so moved nodes are registered with the builder for the
        /// mount point they belong to.
        /// </summary>
        static TreeChangedNode ReadChangedNode(
            PlasticBinaryReader reader,
            MountPointId mountId,
            IList seids,
            MovedReferencesBuilders movedRefsBuilders,
            Options options,
            LocalItemIdSequencer localItemIdSequencer)
        {
            string name = reader.ReadString();

            int itemFsProtection = AreFsProtectionsNeeded(options) ? reader.ReadInt32() : -1;

            int replacedFsProtection = IsReplacedFsProtectionNeeded(options) ? reader.ReadInt32() : -2;

            bool bCheckedOut = reader.ReadBoolean();

            // The status is stored as a 16-bit value holding a byte and is read back through the
            // same byte cast.
            TreeNodeStatus status = (TreeNodeStatus)(byte)reader.ReadInt16();

            RevisionInfo revInfo = RevisionInfoDataStore.ReadRevisionInfo(
                reader, null, null, seids, AreRepositoryModulesNeeded(options));

            if (IsAddedNode(status))
                localItemIdSequencer.Initialize(revInfo.ItemId);

            // The stored name carries the node type; the type is taken from it first, and then it
            // is removed to leave the plain name.
            NodeType type = StorableNodeTranslator.GetNodeTypeFromName(name);
            name = StorableNodeTranslator.GetCleanName(name, type);

            TreeChangedNode node = IsMovedNode(status) ?
                new TreeMovedNode(name, revInfo, status) :
                new TreeChangedNode(name, revInfo, status);

            node.ItemFSProtection = itemFsProtection;
            node.SetAsReplacedFsProtection(replacedFsProtection);

            node.CheckedOut = bCheckedOut;

            ReadAndFillExtraData(reader, node, type, options);

            // Example: an xlink node under the workspace root gives its children a mount id built
            // from the xlink GUID and the root id. A transformed node gives them its own
            // transformed mount id.
            if (type != NodeType.Normal)
            {
                mountId = type == NodeType.Transformed ?
                    node.TransformedMountId :
                    MountPointId.BuildForXlink(node.Xlink.GUID, mountId);
            }

            if (node.Moved)
                movedRefsBuilders.GetMovedReferencesBuilder(mountId).CheckChangedNode(node);

            bool hasReplaceInfo = reader.ReadBoolean();

            if (hasReplaceInfo)
            {
                node.SetAsReplaced(
                    RevisionInfoDataStore.ReadRevisionInfo(
                        reader, null, null, seids, AreRepositoryModulesNeeded(options)));
            }

            // A count of zero returns the node with no children added, which is how a node written
            // with null children reads back.
            uint childrenCount = reader.ReadUInt32();

            if (childrenCount == 0)
                return node;

            for (int i = 0; i < childrenCount; i++)
            {
                TreeChangedNode child = ReadChangedNode(
                    reader, mountId, seids, movedRefsBuilders, options, localItemIdSequencer);
                node.AddChildWithoutChecks(child);
            }

            return node;
        }

        /// <summary>
        /// Reads the type-specific data that follows the revision info. Normal nodes have none,
        /// transformed nodes have a mount point id, and every other type has xlink data.
        /// Transformed nodes stored in a version below 7 can't be read and raise
        /// NotSupportedException.
        /// </summary>
        static void ReadAndFillExtraData(
            PlasticBinaryReader reader, TreeChangedNode node, NodeType type, Options options)
        {
            if (type == NodeType.Normal)
                return;

            if (type == NodeType.Transformed)
            {
                if (NeedFailWithTransformerRules(options))
                {
                    throw new NotSupportedException(
                        "Not supported version of transformed changed node.");
                }

                node.SetAsTransformed(
                    MountPointIdSerializer.Deserialize(reader));
            }
            else
            {
                node.Xlink = ReadXlink(reader, options);
                // Writability isn't among the stored xlink fields; it comes from the node type
                // encoded in the name.
                node.Xlink.Writable = type == NodeType.WritableXlink;
            }
        }

        /// <summary>
        /// The field order must match WriteXlink exactly. Expansion rules are stored only from
        /// version 3 on, so older files leave them unset.
        /// </summary>
        static ClientXlink ReadXlink(PlasticBinaryReader reader, Options options)
        {
            ClientXlink xlink = new ClientXlink();
            xlink.GUID = SerializedObjectManager.DeserializeGUID(reader);
            xlink.Name = reader.ReadString();
            xlink.ChangesetGuid = SerializedObjectManager.DeserializeGUID(reader);
            xlink.ChangesetId = reader.ReadInt64();
            xlink.Root = reader.ReadString();
            xlink.RepSpec = new RepositorySpec();
            xlink.RepSpec.Server = reader.ReadString();
            xlink.RepSpec.Name = reader.ReadString();
            xlink.RelativeRepository = reader.ReadBoolean();
            xlink.RelativeServer = reader.ReadBoolean();

            if (!AreXlinkExpansionRulesNeeded(options))
                return xlink;

            xlink.ExpansionRules = TreeXlinkExpansionRules.Read(reader);

            return xlink;
        }

        static bool IsAddedNode(TreeNodeStatus status)
        {
            return status == TreeNodeStatus.Added;
        }

        static bool IsMovedNode(TreeNodeStatus status)
        {
            return status == TreeNodeStatus.MovedSrc ||
                status == TreeNodeStatus.MovedDst;
        }

        /// <summary>
        /// Writes one node and then its subtree depth-first. Every optional field is guarded by the
        /// same Options test as in ReadChangedNode, because any mismatch would shift all later
        /// fields.
        /// </summary>
        static void WriteChangedNode(
            PlasticBinaryWriter writer,
            TreeChangedNode node,
            IList seids,
            Options options)
        {
            NodeType nodeType = StorableNodeTranslator.GetNodeTypeFromNode(node);
            string wrappedName = StorableNodeTranslator.GetStorableName(node.Name, nodeType);

            writer.WriteString(wrappedName);

            if (AreFsProtectionsNeeded(options))
                writer.WriteInt32(node.ItemFSProtection);

            if (IsReplacedFsProtectionNeeded(options))
                writer.WriteInt32(node.ReplacedFsProtection);

            writer.WriteBool(node.CheckedOut);

            writer.WriteInt16((byte)node.Status);

            RevisionInfoDataStore.WriteRevisionInfo(
                writer, node.RevInfo, seids, AreRepositoryModulesNeeded(options));

            WriteExtraData(writer, node, nodeType, options);

            // A flag comes before the replaced revision so the reader knows whether it is present.
            bool hasReplaceInfo = node.ReplacedRevInfo != null;
            writer.WriteBool(hasReplaceInfo);

            if (hasReplaceInfo)
            {
                RevisionInfoDataStore.WriteRevisionInfo(
                    writer, node.ReplacedRevInfo, seids, AreRepositoryModulesNeeded(options));
            }

            // A node with null children is written with a zero count, the same as an empty list.
            if (node.Children == null)
            {
                writer.WriteUInt32(0);
                return;
            }

            writer.WriteUInt32((uint)node.ChildrenCount);

            foreach (TreeChangedNode child in node.Children)
                WriteChangedNode(writer, child, seids, options);
        }

        /// <summary>
        /// Transformed nodes store only their mount point id; any other node that isn't normal is
        /// written as an xlink.
        /// </summary>
        static void WriteExtraData(
            PlasticBinaryWriter writer,
            TreeChangedNode node,
            NodeType type,
            Options options)
        {
            if (type == NodeType.Normal)
                return;

            if (type == NodeType.Transformed)
            {
                MountPointIdSerializer.Serialize(node.TransformedMountId, writer);
                return;
            }

            WriteXlink(writer, node.ClientXLink, options);
        }

        /// <summary>
        /// Collects, in pre-order, the owners of each node's revision and replaced revision,
        /// keeping only the first occurrence of each. Example: owners A, B, A across three nodes
        /// give the table A, B.
        /// </summary>
        static void WalkTree(TreeChangedNode node, List<SEID> seids)
        {
            if (node.RevInfo != null)
                AddSeid(seids, node.RevInfo.Owner);

            if (node.ReplacedRevInfo != null)
                AddSeid(seids, node.ReplacedRevInfo.Owner);

            if (node.Children == null)
                return;

            foreach (TreeChangedNode child in node.Children)
                WalkTree(child, seids);
        }

        /// <summary>
        /// Null owners are skipped. Contains is a linear scan, so the table stays free of
        /// duplicates at the cost of a search for each owner added.
        /// </summary>
        static void AddSeid(IList seids, SEID seid)
        {
            if (seid == null)
                return;

            if (!seids.Contains(seid))
            {
                seids.Add(seid);
            }
        }

        static void WriteXlink(
            PlasticBinaryWriter writer, ClientXlink xlink, Options options)
        {
            SerializedObjectManager.SerializeGUID(xlink.GUID, writer);
            writer.WriteString(xlink.Name);
            SerializedObjectManager.SerializeGUID(xlink.ChangesetGuid, writer);
            writer.WriteInt64(xlink.ChangesetId);
            writer.WriteString(xlink.Root);
            writer.WriteString(xlink.RepSpec.Server);
            writer.WriteString(xlink.RepSpec.Name);
            writer.WriteBool(xlink.RelativeRepository);
            writer.WriteBool(xlink.RelativeServer);

            if (!AreXlinkExpansionRulesNeeded(options))
                return;

            TreeXlinkExpansionRules.Write(writer, xlink.ExpansionRules);
        }

        /// <summary>
        /// Maps a version byte to the optional parts of the format. Example: version 5 gives
        /// ChgFsProtections, XlinkExpansionRules, RepositoryModules and FailWithTransformerRules,
        /// value 15. Version 8 drops the last one and adds ReplacedFsProtection, value 23. Version
        /// 1 yields only FailWithTransformerRules, value 8.
        /// </summary>
        static Options GetOptionsFromVersion(byte version)
        {
            Options result = Options.None;

            if (version >= CHG_FS_PROTECTIONS_UPGRADE)
                result |= Options.ChgFsProtections;

            if (version >= EXPANSION_RULES_UPGRADE)
                result |= Options.XlinkExpansionRules;

            if (version >= REPOSITORY_MODULES_UPGRADE)
                result |= Options.RepositoryModules;

            // Unlike the other flags, this one marks something missing: versions below 7 lack the
            // mount point id format that transformed nodes need.
            if (version < NEW_MOUNT_POINT_ID_FORMAT_UPGRADE)
                result |= Options.FailWithTransformerRules;

            if (version >= REPLACED_FS_PROTECTION_UPGRADE)
                result |= Options.ReplacedFsProtection;

            return result;
        }

        static bool NeedFailWithTransformerRules(Options options)
        {
            return (options & Options.FailWithTransformerRules) == Options.FailWithTransformerRules;
        }

        static bool AreFsProtectionsNeeded(Options options)
        {
            return (options & Options.ChgFsProtections) == Options.ChgFsProtections;
        }

        static bool IsReplacedFsProtectionNeeded(Options options)
        {
            return (options & Options.ReplacedFsProtection) == Options.ReplacedFsProtection;
        }

        static bool AreXlinkExpansionRulesNeeded(Options options)
        {
            return (options & Options.XlinkExpansionRules) == Options.XlinkExpansionRules;
        }

        static bool AreRepositoryModulesNeeded(Options options)
        {
            return (options & Options.RepositoryModules) == Options.RepositoryModules;
        }

        /// <summary>
        /// The optional format parts derived from the version; each member is one bit, so they
        /// combine freely.
        /// </summary>
        [Flags]
        enum Options
        {
            None = 0,
            ChgFsProtections = 1,
            XlinkExpansionRules = 2,
            RepositoryModules = 4,
            FailWithTransformerRules = 8,
            ReplacedFsProtection = 16,
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");

        /// <summary>
        /// The versions from which each optional part appears; the reader rejects anything above 8.
        /// </summary>
        const byte CHG_FS_PROTECTIONS_UPGRADE = 2;
        const byte EXPANSION_RULES_UPGRADE = 3;
        const byte REPOSITORY_MODULES_UPGRADE = 5;
        const byte NEW_MOUNT_POINT_ID_FORMAT_UPGRADE = 7;
        const byte REPLACED_FS_PROTECTION_UPGRADE = 8;
        const byte CURRENT_VERSION = 8;

        const string TREE_HEADER = "Plastic SCM wktree file";
    }

    /// <summary>
    /// Stores xlink expansion rules as a 16-bit count followed by each rule's branch GUID, target
    /// branch GUID and user-defined flag. A null list is written as count -1 and read back as null,
    /// which keeps it distinct from an empty list with count 0.
    /// </summary>
    public static class TreeXlinkExpansionRules
    {
        public static IList<ExpansionRule> Read(PlasticBinaryReader reader)
        {
            int itemsCount = reader.ReadInt16();

            if (itemsCount < 0)
                return null;

            IList<ExpansionRule> result = new List<ExpansionRule>(itemsCount);

            for (int i = 0; i < itemsCount; i++)
            {
                ExpansionRule rule = new ExpansionRule();
                rule.Branch = SerializedObjectManager.DeserializeGUID(reader);
                rule.TargetBranch = SerializedObjectManager.DeserializeGUID(reader);
                rule.bIsUserDefined = reader.ReadBoolean();
                result.Add(rule);
            }

            return result;
        }

        public static void Write(PlasticBinaryWriter writer, IList<ExpansionRule> rules)
        {
            if (rules == null)
            {
                writer.WriteInt16(-1);
                return;
            }
            writer.WriteInt16((short)rules.Count);

            foreach (ExpansionRule rule in rules)
            {
                SerializedObjectManager.SerializeGUID(rule.Branch, writer);
                SerializedObjectManager.SerializeGUID(rule.TargetBranch, writer);
                writer.WriteBool(rule.bIsUserDefined);
            }
        }
    }
}
