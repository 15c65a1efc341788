/*
 * Writes and reads an array of pending merge links in binary. The format is a count, then for each
 * link its merge type byte, base and source changeset ids, and a count-prefixed list of revision
 * merges (item, source revision id, change type). Serialize and Deserialize mirror each other
 * field by field, so a change to one needs the same change in the other.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common.Serialization
{
    [System.Serializable]
    public class SerializedPendingMergeLinks : SerializationBase
    {
        protected SerializedPendingMergeLinks(
            SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SerializedPendingMergeLinks(PendingMergeLink[] data)
        {
            mData = data;
        }

        public PendingMergeLink[] Data
        {
            get { return mData; }
        }

        public void InitializeForAgregation() {
            // Sets the mbSerializeOnSink flag inherited from SerializationBase to false.
            mbSerializeOnSink = false;
        }

        #region SerializationBase Methods
        public override void Serialize(PlasticBinaryWriter bw)
        {
            // A null array is written as count 0, so it reads back as an empty array, not null.
            if (mData == null)
            {
                bw.WriteInt32(0);
                return;
            }

            bw.WriteInt32(Data.Length);

            foreach (var pendingMergeLink in Data)
            {
                Write(pendingMergeLink, bw);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // With no reader, the data becomes an empty array.
            if (br == null)
            {
                mData = new PendingMergeLink[0];
                return;
            }

            int count = br.ReadInt32();

            List<PendingMergeLink> links = new List<PendingMergeLink>();

            for (int i = 0; i < count; i++)
            {
                links.Add(Read(br));
            }

            mData = links.ToArray();
        }
        #endregion

        void Write(PendingMergeLink link, PlasticBinaryWriter bw)
        {
            bw.WriteByte((byte)link.MergeType);
            bw.WriteInt64(link.BaseChangesetId);
            bw.WriteInt64(link.SourceChangesetId);

            // A link without revision merges writes a zero count, and Read then rebuilds it with
            // the constructor that takes no revision merges.
            if (!link.HasRevisionMerges)
            {
                bw.WriteInt32(0);
                return;
            }

            bw.WriteInt32(link.RevisionMerges.Length);

            foreach (var revMerge in link.RevisionMerges)
            {
                Write(revMerge, bw);
            }
        }

        void Write(MergeChange revMerge, PlasticBinaryWriter bw)
        {
            // The item is widened to Int64 and the type narrowed to Int16; ReadRevisionMerge must
            // read them back with the same widths and in the same order.
            bw.WriteInt64((long)revMerge.Item);
            bw.WriteInt64(revMerge.SourceRevisionId);
            bw.WriteInt16((short)revMerge.Type);
        }

        PendingMergeLink Read(PlasticBinaryReader br)
        {
            MergeType mergeType = (MergeType)br.ReadByte();
            long baseChangesetId = br.ReadInt64();
            long sourceChangesetId = br.ReadInt64();

            int revMergesCount = br.ReadInt32();

            // A zero count is what Write emits for links without revision merges, so such links
            // are rebuilt without a revision merge array.
            if (revMergesCount == 0)
            {
                return new PendingMergeLink(
                    baseChangesetId, sourceChangesetId, mergeType);
            }

            List<MergeChange> revMerges = new List<MergeChange>();

            for (int i = 0; i < revMergesCount; i++)
            {
                revMerges.Add(ReadRevisionMerge(br));
            }

            return new PendingMergeLink(
                baseChangesetId, sourceChangesetId, mergeType, revMerges.ToArray());
        }

        MergeChange ReadRevisionMerge(PlasticBinaryReader br)
        {
            long item = br.ReadInt64();

            long srcRevId = br.ReadInt64();
            MergeChangeType type = (MergeChangeType)br.ReadInt16();

            return new MergeChange(item, srcRevId, type);
        }

        PendingMergeLink[] mData = null;
    }
}
