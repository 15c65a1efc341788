/*
 * Writes and reads a selector content. The stream holds a short header (-1 for null, 0 otherwise),
 * the repository id, the changeset id, the tree, and last the SEID table built up while the tree
 * was written. On read, the tree is loaded first; then the SEID array is read and passed with the
 * tree and repository id to SerializedTreeNode.ResolveFieldDependencies.
 */
using System.Collections;
using System.Runtime.Serialization;

using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Serialization
{
    [System.Serializable]
    public class SerializedSelectorContent : SerializationBase
    {
        protected SerializedSelectorContent(
            SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SerializedSelectorContent(RepId repId, SelectorContent data)
        {
            mData = data;
            mRepId = repId;
        }   

        public SelectorContent Data
        {
            get { return mData; }
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
                // The -1 header alone marks null data, and Deserialize checks for it before
                // reading anything else.
                bw.WriteInt16(-1);
                return;
            }

            bw.WriteInt16(0);

            // seidCache is handed to the serializator that writes the tree, and the cache is
            // written only after the tree, so it holds whatever the tree serialization added.
            Hashtable seidCache = new Hashtable();

            SerializedObjectManager serializator = 
                new SerializedObjectManager(seidCache, false, true);

            SerializationHelper serializationHelper =
                new SerializationHelper();

            SerializedObjectManager.SerializeRepId(mRepId, bw);
            bw.WriteInt64(mData.ChangesetId);
            SerializedTreeNode.SerializeTreeNode(mData.Tree, serializator, bw);
            serializationHelper.SerializeSEIDHashtable(seidCache, bw);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // A null reader or a -1 header gives null data; with a 0 header, the rest of the
            // stream is read.
            if (br == null || 
                (br.ReadInt16() == -1))
            {
                mData = null;
                return;
            }

            // TickCount is used only to log how long the read took.
            int tickCount = System.Environment.TickCount;

            Hashtable seidCache = new Hashtable();

            SerializedObjectManager serializator = 
                new SerializedObjectManager(seidCache, false, true);

            SerializationHelper serializationHelper =
                new SerializationHelper();

            mRepId = SerializedObjectManager.DeserializeRepId(br);
            mData = new SelectorContent();
            mData.ChangesetId = br.ReadInt64();
            mData.Tree = SerializedTreeNode.DeserializeTreeNode(br, serializator);
            // The SEID table sits after the tree in the stream, so it is read only after the whole
            // tree has been read.
            SEID[] seids = serializationHelper.DeserializeSEIDArray(br);
            SerializedTreeNode.ResolveFieldDependencies(mData.Tree,
                seids, mRepId, serializationHelper);

            SerializationBase.mLog.InfoFormat("Time selector content package {0} ms",
                System.Environment.TickCount - tickCount);
        }

        SelectorContent mData = null;
        RepId mRepId = RepId.Invalid;
    }
}
