/*
 * Writes a tree of TreeNodes and its repository id to a binary stream, and rebuilds it from one.
 * Nodes are written depth first: name, FS protection and revision info, then kind-specific data
 * and a child count followed by the children. Xlink and reference nodes carry no kind field;
 * instead their names are prefixed, and the reader detects the prefix. A SEID table handed to the
 * object manager is written after the tree. On reading, each node's revision owner is resolved
 * against the SEID list read back.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using Codice.CM.Common.Tree;
using Codice.CM.Common.Tree.Partial;

namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public class SerializedTreeNode : SerializationBase
    {
        public SerializedTreeNode(RepId repId, TreeNode data)
        {
            mData = data;

            mRepId = repId;
        }

        public TreeNode Data
        {
            get { return mData; }
        }

        public RepId RepId
        {
            get { return mRepId; }
        }

        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        protected SerializedTreeNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Int16 -1 marks an empty tree and 0 a present one. Then come the repository id, the tree
        /// and the SEID table, the same order Deserialize reads them in.
        /// </summary>
        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
                bw.WriteInt16(-1);
                return;
            }

            bw.WriteInt16(0);

            Hashtable allSeidsToSerialize = new Hashtable();
            SerializedObjectManager serializator = new SerializedObjectManager(
                allSeidsToSerialize, false, true);

            SerializationHelper serializationHelper = new SerializationHelper();

            SerializedObjectManager.SerializeRepId(mRepId, bw);

            SerializeTreeNode(mData, serializator, bw);

            serializationHelper.SerializeSEIDHashtable(allSeidsToSerialize, bw);
        }

        /// <summary>
        /// Pre-order walk. For a root with two leaf children, the stream holds the root's fields
        /// and count 2, the first child's fields and count 0, then the second child's fields and
        /// count 0. Reference nodes add their Int64 revision id and one revision-type byte, and
        /// xlink nodes their xlink. Both come before the child count, which is where
        /// InstanceTreeNode expects them.
        /// </summary>
        internal static void SerializeTreeNode(
            TreeNode node,
            SerializedObjectManager serializator,
            PlasticBinaryWriter writer)
        {
            TreeNodeType type = GetNodeType(node);

            SerializeFields(node, type, serializator, writer);

            if (type == TreeNodeType.Reference)
            {
                writer.WriteInt64(
                    (node as Codice.CM.Common.Tree.Partial.ReferenceTreeNode).RevId);

                writer.WriteByte((byte)(
                    node as Codice.CM.Common.Tree.Partial.ReferenceTreeNode).RevType);
            }

            if (type == TreeNodeType.Xlink)
            {
                SerializedObjectManager.SerializeXlink(
                    XlinkTreeNode.GetXlink(node),
                    writer);
            }

            uint childCount = (uint) node.ChildrenCount;

            writer.WriteUInt32(childCount);

            if (childCount == 0)
                return;

            foreach (TreeNode child in node.Children)
            {
                SerializeTreeNode(child, serializator, writer);
            }
        }

        /// <summary>
        /// Writes the name as it stands, without any xlink or reference prefix; a null or empty
        /// name is written as an empty string.
        /// </summary>
        internal static void SerializeFields(
            TreeNode node,
            SerializedObjectManager serializator,
            PlasticBinaryWriter writer)
        {
            string nodeName = string.IsNullOrEmpty(node.Name) ? string.Empty : node.Name;
            SerializeFields(
                nodeName,
                node.RevInfo,
                node.ItemFSProtection,
                serializator,
                writer);
        }

        /// <summary>
        /// Marks special nodes through the name: an xlink named lib is written as xlink\:/lib, and
        /// a reference as ref\:/lib. GetNodeType returns a single kind, so at most one prefix is
        /// added.
        /// </summary>
        private static void SerializeFields(
            TreeNode node,
            TreeNodeType type,
            SerializedObjectManager serializator,
            PlasticBinaryWriter writer)
        {
            string itemName = node.Name;

            if (itemName == null)
                itemName = string.Empty;

            if (type == TreeNodeType.Xlink)
                itemName = AppendPreffix(itemName, XLINK_PREFFIX);

            if (type == TreeNodeType.Reference)
                itemName = AppendPreffix(itemName, REF_PREFFIX);

            SerializeFields(
                itemName,
                node.RevInfo,
                node.ItemFSProtection,
                serializator,
                writer);
        }

        private static void SerializeFields(
            string name,
            RevisionInfo revInfo,
            int itemFSprotection,
            SerializedObjectManager serializator,
            PlasticBinaryWriter writer)
        {
            writer.WriteString(name);
            writer.WriteInt32(itemFSprotection);

            serializator.SerializeRevisionInfo(revInfo, writer);
        }

        /// <summary>
        /// A null reader or an Int16 -1 marker yields no tree. Otherwise the parts are read in the
        /// order Serialize wrote them; owners and repository ids are then fixed up and the elapsed
        /// time is logged.
        /// </summary>
        public override void Deserialize(PlasticBinaryReader br)
        {
            if (br == null || br.ReadInt16() == -1)
            {
                mData = null;
                return;
            }

            int tick = System.Environment.TickCount;

            Hashtable allSeidsToDeserialize = new Hashtable();
            SerializedObjectManager serializator = new SerializedObjectManager(
                allSeidsToDeserialize, false, true);

            SerializationHelper serializationHelper = new SerializationHelper();

            mRepId = SerializedObjectManager.DeserializeRepId(br);
            mData = DeserializeTreeNode(br, serializator);

            SEID[] seids = serializationHelper.DeserializeSEIDArray(br);
            ResolveFieldDependencies(mData, seids, mRepId, serializationHelper);

            mLog.InfoFormat(
                "Time deserializing TreeNode package {0} ms",
                (System.Environment.TickCount - tick));
        }

        /// <summary>
        /// Repository ids are not stored per node, so every node's revision info gets the package's
        /// id here, and its owner is replaced by the resolved SEID. Nodes without revision info are
        /// skipped, but their children are still visited.
        /// </summary>
        internal static void ResolveFieldDependencies(
            TreeNode node,
            SEID[] seids,
            RepId repId,
            SerializationHelper serializatorHelper)
        {
            if (node.RevInfo != null)
            {
                node.RevInfo.Owner = serializatorHelper.ResolveSEIDField(node.RevInfo.Owner, seids);
                node.RevInfo.RepId = repId;
            }

            if (!node.HasChildren)
                return;

            foreach (TreeNode child in node.Children)
            {
                ResolveFieldDependencies(child, seids, repId, serializatorHelper);
            }
        }

        /// <summary>
        /// Reads the common fields and lets InstanceTreeNode read any kind-specific data. It then
        /// reads the child count and each child recursively, in the order Serialize wrote them.
        /// </summary>
        internal static TreeNode DeserializeTreeNode(
            PlasticBinaryReader reader,
            SerializedObjectManager serializator)
        {
            string itemName = reader.ReadString();
            int itemFSprotection = reader.ReadInt32();

            RevisionInfo revInfo = serializator.DeserializeRevisionInfo(reader);

            TreeNode node = InstanceTreeNode(reader, itemName, revInfo, itemFSprotection);

            uint childrenCount = reader.ReadUInt32();

            for (int i = 0; i < childrenCount; i++)
            {
                TreeNode child = DeserializeTreeNode(reader, serializator);
                node.AddChildWithoutChecks(child);
            }

            return node;
        }

        /// <summary>
        /// The reference prefix is tested first. For ref\:/lib, the node becomes a
        /// ReferenceTreeNode named lib, built from the revision id and type that follow, and the
        /// revision info read earlier is not passed to it. An xlink\:/ name yields a plain node
        /// renamed without the prefix and wrapped with the xlink read next.
        /// </summary>
        private static TreeNode InstanceTreeNode(
            PlasticBinaryReader reader,
            string name,
            RevisionInfo revInfo,
            int itemfsprot)
        {
            if (IsRefNode(name))
            {
                name = GetCleanName(name, REF_PREFFIX);

                long revId = reader.ReadInt64();

                EnumRevisionType revType = (EnumRevisionType)reader.ReadByte();

                return new ReferenceTreeNode(name, revId, itemfsprot, revType);
            }

            TreeNode nodeToReturn = new TreeNode(name, revInfo, itemfsprot);

            if (!IsXlinkNode(name))
                return nodeToReturn;

            nodeToReturn.Name = GetCleanName(name, XLINK_PREFFIX);

            Xlink xlink = SerializedObjectManager.DeserializeXlink(reader);

            return new XlinkTreeNode(nodeToReturn, xlink);
        }

        /// <summary>
        /// Xlink is tested before reference, so a node matching both is written as an xlink.
        /// </summary>
        private static TreeNodeType GetNodeType(TreeNode node)
        {
            if (XlinkTreeNode.IsXlinkNode(node))
                return TreeNodeType.Xlink;

            if (ReferenceTreeNode.IsReference(node))
                return TreeNodeType.Reference;

            return TreeNodeType.Normal;
        }

        private static bool IsXlinkNode(string name)
        {
            return name.StartsWith(XLINK_PREFFIX);
        }

        private static bool IsRefNode(string name)
        {
            return name.StartsWith(REF_PREFFIX);
        }

        private static bool IsSpecialNode(string name)
        {
            return !(name.IndexOf(SPECIAL_NODE_KEY) == -1);
        }

        private static string GetCleanName(string name, string preffix)
        {
            return name.Substring(preffix.Length);
        }

        private static string AppendPreffix(string name, string preffix)
        {
            return preffix + name;
        }

        private TreeNode mData;
        private RepId mRepId;

        private enum TreeNodeType
        {
            Normal = 0x0,
            Xlink = 0x1,
            Reference = 0x2
        }

        /// <summary>
        /// Both prefixes below end with this key.
        /// </summary>
        const string SPECIAL_NODE_KEY = @"\:/";

        //xlink
        const string XLINK_PREFFIX = @"xlink\:/";

        // ref
        const string REF_PREFFIX = @"ref\:/";
    }
}
