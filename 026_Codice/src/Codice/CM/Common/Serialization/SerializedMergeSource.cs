/*
 * Wraps a MergeSource so it can be written to and read back from binary streams. Serialize writes
 * four 64-bit ids, the merge options as a 32-bit value and the repository info, then three
 * optional members, each preceded by a presence flag. Deserialize reads the same fields in the
 * same order, so any change to one method must be mirrored in the other or every later field is
 * read misaligned.
 */
using System;
using Codice.CM.Common.Merge;

namespace Codice.CM.Common.Serialization
{
    [Serializable()]
    public class SerializedMergeSource : SerializationBase 
    {
        public SerializedMergeSource(MergeSource data)
        {
            mData = data;
        }

        public MergeSource Data
        {
            get { return mData; }
        }

        /// <summary>
        /// The stream format has no marker for a missing MergeSource, so a null payload is refused
        /// here instead of being written.
        /// </summary>
        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
                throw new NotImplementedException(
                    "Serializing a null MergeSource is not allowed");
            }

            bw.WriteInt64(mData.ancestorCsetId);
            bw.WriteInt64(mData.srcCsetId);
            bw.WriteInt64(mData.dstCsetId);
            bw.WriteInt64(mData.dstBrId);
            bw.WriteUInt32((uint)mData.mergeOptions);
            SerializedObjectManager.SerializeClientSideRepositoryInfo(
                mData.repInfo, bw);
            // Each optional member gets a boolean presence flag ahead of its data; Deserialize
            // reads that flag to decide whether to read the member, so a false flag leaves the
            // field null.
            bw.WriteBool(mData.pendingMergeLinks != null);
            if (mData.pendingMergeLinks != null)
                mData.pendingMergeLinks.Serialize(bw);
            bw.WriteBool(mData.PreviousSolvedConflicts != null);
            if (mData.PreviousSolvedConflicts != null)
                mData.PreviousSolvedConflicts.Serialize(bw);
            bw.WriteBool(mData.wkChanges != null);
            if (mData.wkChanges != null)
                mData.wkChanges.Serialize(bw);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // A null reader yields a null Data instead of throwing.
            if (br == null)
            {
                mData = null;
                return;
            }

            mData = new MergeSource();
            mData.ancestorCsetId = br.ReadInt64();
            mData.srcCsetId = br.ReadInt64();
            mData.dstCsetId = br.ReadInt64();
            mData.dstBrId = br.ReadInt64();
            // The cast rebuilds the options enum from the raw 32-bit value written by Serialize.
            mData.mergeOptions = (MergeOptions) br.ReadUInt32();
            mData.repInfo = SerializedObjectManager.
                DeserializeClientSideRepositoryInfo(br);
            bool bHaveSerializedData = br.ReadBoolean();
            if (bHaveSerializedData)
            {
                // Built with empty constructor arguments, then populated from the stream by
                // Deserialize.
                SerializedPendingMergeLinks plinks =
                    new SerializedPendingMergeLinks(null);
                plinks.Deserialize(br);
                mData.pendingMergeLinks = plinks;
            }
            bHaveSerializedData = br.ReadBoolean();
            if (bHaveSerializedData)
            {
                MergeConflictArray conflictsData = new MergeConflictArray();
                conflictsData.Deserialize(br);
                mData.PreviousSolvedConflicts = conflictsData;
            }
            bHaveSerializedData = br.ReadBoolean();
            if (bHaveSerializedData)
            {
                SerializedTreeChangedNode wkChanges =
                    new SerializedTreeChangedNode(
                        RepId.Invalid, null, false);
                wkChanges.Deserialize(br);
                mData.wkChanges = wkChanges;
            }
        }

        /// <summary>
        /// Constructor used by .NET runtime serialization for the [Serializable] path; it only
        /// delegates to the base class.
        /// </summary>
        protected SerializedMergeSource(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Null until set by the public constructor or by Deserialize, which replaces it with a
        /// fresh MergeSource or with null.
        /// </summary>
        MergeSource mData = null;
    }
}
