/*
 * Writes and reads a tree of changed nodes depth-first. The stream holds the repository id, a flag
 * saying whether check-in data is included, the node tree, then the SEID table collected during
 * the write. Each node starts with a status byte. Xlink nodes use the codes 201 to 203 and carry
 * only the xlink and optional check-in data. Other nodes carry their fields, a checked-out flag,
 * optional check-in data, and a child count followed by the children. Reading needs a node creator
 * set through the static SetNodeCreator; moved nodes are cross-linked after the whole tree is
 * read, before SEIDs are resolved.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Serialization
{
    [System.Serializable]
    public class SerializedTreeChangedNode : SerializationBase
    {
        /// <summary>
        /// Deserialize uses CreateTreeMovedNode for MovedSrc and MovedDst statuses and
        /// CreateTreeChangedNode for every other status, xlinks included.
        /// </summary>
        public interface ITreeChangedNodeCreator
        {
            ChangedNode CreateTreeChangedNode(string name, RevisionInfo revInfo, TreeNodeStatus status);
            ChangedNode CreateTreeMovedNode(string name, RevisionInfo revInfo, TreeNodeStatus status);
        }

        protected SerializedTreeChangedNode(
            SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The creator is static and shared by every instance; it must be set before any
        /// Deserialize call, which asserts it is not null.
        /// </summary>
        public static void SetNodeCreator(ITreeChangedNodeCreator creator)
        {
            mNodeCreator = creator;
        }

        public SerializedTreeChangedNode(
            RepId repId, ChangedNode data, bool bHashCheckInData)
        {
            mData = data;
            mRepId = repId;
            mbHashCheckInData = bHashCheckInData;
        }   

        public ChangedNode Data
        {
            get { return mData; }
        }

        public void InitializeForMemorySerialization() {
            mbSerializeOnSink = false;
        }


        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
               // Null data writes nothing at all, not even the repository id.
               return;
            }

            Hashtable seidCache = new Hashtable();

            SerializedObjectManager serializator = 
                new SerializedObjectManager(seidCache, false, true);

            SerializationHelper serializationHelper =
                new SerializationHelper();

            SerializedObjectManager.SerializeRepId(mRepId, bw);
            // The flag goes into the stream, and Deserialize takes its own setting from it, so
            // both sides agree on whether check-in data follows each node.
            bw.WriteBool(mbHashCheckInData);
            SerializeTreeChangedNode(mData, serializator, bw);
            serializationHelper.SerializeSEIDHashtable(seidCache, bw);
        }

        void SerializeTreeChangedNode(ChangedNode node,
            SerializedObjectManager serializator, PlasticBinaryWriter writer)
        {
            writer.WriteByte(GetStatusToSerialize(node));

            // Xlinked nodes write no fields, no checked-out flag and no children, only the xlink
            // and, if enabled, the check-in data.
            if(node.Xlinked)
            {
                SerializedObjectManager.SerializeXlink(node.Xlink, writer);

                if (mbHashCheckInData)
                {
                    SerializeCheckinData(node.CheckinData, writer); 
                }
                return;
            }

            // DeserializeTreeChangedNode reads what this writes as a name, an Int32 file-system
            // protection and the revision info.
            SerializedTreeNode.SerializeFields(node, serializator, writer);
            writer.WriteBool(node.CheckedOut);

            if (mbHashCheckInData)
            {
                SerializeCheckinData(node.CheckinData, writer); 
            }

            UInt32 childrenCount = (UInt32)node.ChildrenCount;

            writer.WriteUInt32(childrenCount);

            if (childrenCount == 0) 
                return;

            // Children follow their count directly, so the reader rebuilds the tree recursively in
            // the same order.
            foreach (ChangedNode childNode in node.Children)
            {
                SerializeTreeChangedNode(childNode, serializator, writer);
            }           
        }

        void SerializeCheckinData(CheckinItemData ciData,
            PlasticBinaryWriter writer)
        {
            if (ciData == null)
            {
                // Null check-in data is written as the -5 new id alone, with no further fields.
                writer.WriteInt64(NEW_ID_FOR_NULL_CHECKIN_DATA);
                return;
            }

            writer.WriteInt64(ciData.NewId);
            writer.WriteString(ciData.Hash);
            writer.WriteInt64(ciData.Size);
            writer.WriteInt32(ciData.ItemFSProtection);
            writer.WriteInt16((short)ciData.Type);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // Fails at once if SetNodeCreator was never called.
            CmAssert.AssertTrue(mNodeCreator != null);

            if (br == null)
            {
                mData = null;
                return;
            }

            int tickCount = System.Environment.TickCount;

            Hashtable seidCache = new Hashtable();

            SerializedObjectManager serializator = 
                new SerializedObjectManager(seidCache, false, true);

            SerializationHelper serializationHelper =
                new SerializationHelper();

            MovedReferencesBuilder movedRefsBuilder =
                new MovedReferencesBuilder();

            mRepId = SerializedObjectManager.DeserializeRepId(br);
            mbHashCheckInData = br.ReadBoolean();
            mData = DeserializeTreeChangedNode(br, serializator, movedRefsBuilder);
            // Moves are linked only after the whole tree is read, because a move's source and
            // destination can lie anywhere in the tree, in either order.
            movedRefsBuilder.ResolveMoveReferences();
            SEID[] seids = serializationHelper.DeserializeSEIDArray(br);
            SerializedTreeNode.ResolveFieldDependencies(mData,
                seids, mRepId, serializationHelper);

            SerializationBase.mLog.InfoFormat(
                "Time deserializing TreeChangedNode package {0} ms",
                System.Environment.TickCount - tickCount);
        }

        ChangedNode DeserializeTreeChangedNode(
            PlasticBinaryReader reader, SerializedObjectManager serializator,
            MovedReferencesBuilder movedRefsBuilder)
        {
            ChangedNode result = null;
            bool bIsXlink;
            TreeNodeStatus status =
                GetSerializedStatus(reader.ReadByte(), out bIsXlink);

            if (bIsXlink)
            {
                Xlink xlink = SerializedObjectManager.DeserializeXlink(reader);

                // An xlink node is named after its xlink and has no revision info.
                ChangedNode xNode = mNodeCreator.CreateTreeChangedNode(
                    xlink.Name, null, status);
                xNode.Xlink = xlink;

                if (mbHashCheckInData)
                {
                    xNode.CheckinData = DeserializeCheckinItemData(reader);
                }

                return xNode;
            }

            string name = reader.ReadString();
            int fsProt = reader.ReadInt32();
            RevisionInfo revInfo = serializator.DeserializeRevisionInfo(reader);

            if (status == TreeNodeStatus.MovedSrc ||
                status == TreeNodeStatus.MovedDst)
            {
                result = mNodeCreator.CreateTreeMovedNode(
                    name, revInfo, status);
            }
            else
            {
                result = mNodeCreator.CreateTreeChangedNode(
                    name, revInfo, status);
            }

            result.ItemFSProtection = fsProt;

            // This must follow node creation, because the node's moved flags decide whether it is
            // registered as a move source or destination under its item id.
            movedRefsBuilder.CheckChangedNode(result);

            result.CheckedOut = reader.ReadBoolean();

            if (mbHashCheckInData)
            {
                result.CheckinData = DeserializeCheckinItemData(reader);
            }

            UInt32 childrenCount = reader.ReadUInt32();

            for (UInt32 i = 0; i < childrenCount; i++)
            {
                // Each child is read recursively with the same builder, so moves anywhere in the
                // tree are collected.
                result.AddChildWithoutChecks(DeserializeTreeChangedNode(
                    reader, serializator, movedRefsBuilder));
            }

            return result;
        }

        CheckinItemData DeserializeCheckinItemData(
            PlasticBinaryReader reader)
        {
            long newItemId = reader.ReadInt64();
            // A -5 new id means null check-in data with no more fields. Otherwise the initializer
            // assignments run in textual order, which must match the order SerializeCheckinData
            // writes.
            if (newItemId == NEW_ID_FOR_NULL_CHECKIN_DATA)
                return null;

            return new CheckinItemData()
            {
                NewId = newItemId,
                Hash = reader.ReadString(),
                Size = reader.ReadInt64(),
                ItemFSProtection = reader.ReadInt32(),
                Type = (EnumRevisionType)reader.ReadInt16()
            };
        }

        byte GetStatusToSerialize(ChangedNode node)
        {
            byte result;

            // Non-xlink nodes write their TreeNodeStatus as a byte. Xlink nodes map Normal, Added
            // and Deleted to 201, 202 and 203, so an added xlink becomes 202, and any other status
            // throws.
            if(node.Xlink == null)
            {
                result = (byte)node.Status;
            }
            else
            {
                switch(node.Status)
                {
                    case TreeNodeStatus.Normal:
                        result = (byte)TreeSerializedNodeStatus.NormalXlink;
                        break;
                    case TreeNodeStatus.Added:
                        result = (byte)TreeSerializedNodeStatus.AddedXlink;
                        break;
                    case TreeNodeStatus.Deleted:
                        result = (byte)TreeSerializedNodeStatus.DeletedXlink;
                        break;
                    default:
                        throw new NotImplementedException(
                            string.Format("The status {0} is not supported for xlinks",
                            node.Status.ToString()));
                }
            }

            return result;
        }

        TreeNodeStatus GetSerializedStatus(byte bstatus, out bool bXlink)
        {      
            // Enum.IsDefined needs the byte argument to match TreeNodeStatus's underlying type.
            // Any defined status is read as a plain node. Otherwise the byte is taken as an xlink
            // code: 203 gives Deleted with bXlink true, and unknown codes throw.
            bool bIsTreeNodeStatus =
                Enum.IsDefined(typeof(TreeNodeStatus), bstatus);

            TreeSerializedNodeStatus serializedStatus;

            TreeNodeStatus status;

            if (bIsTreeNodeStatus)
            {
                bXlink = false;

                status = (TreeNodeStatus)bstatus;
            }
            else
            {
                serializedStatus = (TreeSerializedNodeStatus)bstatus;
                bXlink = true;

                switch(serializedStatus)
                {
                    case TreeSerializedNodeStatus.NormalXlink:
                        status = TreeNodeStatus.Normal;
                        break;
                    case TreeSerializedNodeStatus.AddedXlink:
                        status = TreeNodeStatus.Added;
                        break;
                    case TreeSerializedNodeStatus.DeletedXlink:
                        status = TreeNodeStatus.Deleted;
                        break;
                    default:
                        throw new NotImplementedException(
                            string.Format("The status {0} is not supported for xlinks",
                            serializedStatus.ToString()));
                }
            }

            return status;
        }

        /// <summary>
        /// These values must stay outside the defined TreeNodeStatus values, because
        /// GetSerializedStatus treats any defined TreeNodeStatus byte as a non-xlink status.
        /// </summary>
        enum TreeSerializedNodeStatus : byte
        {
            NormalXlink = 201,
            AddedXlink = 202,
            DeletedXlink = 203
        }

        const long NEW_ID_FOR_NULL_CHECKIN_DATA = -5;

        ChangedNode mData = null;
        RepId mRepId = RepId.Invalid;

        /// <summary>
        /// Set by the constructor before a write and from the stream during a read.
        /// </summary>
        bool mbHashCheckInData = false;

        static ITreeChangedNodeCreator mNodeCreator = null;
    }
}
