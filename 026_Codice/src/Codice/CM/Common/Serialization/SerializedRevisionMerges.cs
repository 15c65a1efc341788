/*
 * Writes an array of revision merges so that each merge link appears only once. The stream holds a
 * count-prefixed table of distinct links, then each revision merge with its source and destination
 * revision ids, change type and link id. On read, the link table is loaded into a dictionary keyed
 * by link id, and each revision merge looks up its link there. Link details and changesets go
 * through a SerializedObjectManager.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Codice.CM.Common.Serialization
{
    [System.Serializable]
    public class SerializedRevisionMerges : SerializationBase
    {
        protected SerializedRevisionMerges(
            SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SerializedRevisionMerges(RevisionMerge[] data)
        {
            mData = data;
        }

        public RevisionMerge[] Data
        {
            get { return mData; }
        }

        public void InitializeForAgregation() {
            mbSerializeOnSink = false;
        }

        #region SerializationBase Methods
        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
                // Null data writes two zero counts, an empty link table and no merges, which
                // matches the two counts Deserialize reads.
                bw.WriteInt32(0);
                bw.WriteInt32(0);
                return;
            }

            // The table holds only links with content, each written once even when several merges
            // share it.
            ICollection<LinkRealizationInfo> links = GetLinks();

            bw.WriteInt32(links.Count);

            // The foreach casts each LinkRealizationInfo to MergeLinkRealizationInfo, so the links
            // must be of that type.
            foreach (MergeLinkRealizationInfo linkInfo in links)
            {
                Write(linkInfo, bw);
            }

            bw.WriteInt32(Data.Length);

            foreach (RevisionMerge revMerge in Data)
            {
                Write(revMerge, bw);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            if (br == null)
            {
                mData = new RevisionMerge[0];
                return;
            }

            int linksCount = br.ReadInt32();
            Dictionary<long, MergeLinkRealizationInfo> linksCache = 
                new Dictionary<long, MergeLinkRealizationInfo>();

            for (int i = 0; i < linksCount; i++)
            {
                MergeLinkRealizationInfo link = Read(br);
                // Links are keyed by Id for the merges that follow; Dictionary.Add throws if the
                // stream holds the same id twice.
                linksCache.Add(link.Id, link);
            }

            int revMergesCount = br.ReadInt32();

            List<RevisionMerge> revMerges = new List<RevisionMerge>();

            for (int i = 0; i < revMergesCount; i++)
            {
                revMerges.Add(Read(br, linksCache));
            }

            mData = revMerges.ToArray();
        }
        #endregion

        void Write(RevisionMerge revMerge, PlasticBinaryWriter bw)
        {
            bw.WriteInt64(revMerge.SrcRevId);
            bw.WriteInt64(revMerge.DstRevId);
            bw.WriteInt16((short)revMerge.Type);
            // Only the link id goes here, because the link body was already written in the link
            // table ahead of the merges.
            bw.WriteInt64(revMerge.Link.Id);
        }

        void Write(MergeLinkRealizationInfo link, PlasticBinaryWriter bw)
        {
            // The write order is repository object info, link id, name, source and destination
            // changesets, then a presence flag and an optional base changeset. Read(br) follows
            // the same order.
            mSerializator.SerializeRepObjectInfo(link, bw);
            bw.WriteInt64(link.IdLink);
            bw.WriteString(link.LinkName);

            mSerializator.SerializeChangesetInfo(link.SourceObject as ChangesetInfo, bw);
            mSerializator.SerializeChangesetInfo(
                link.DestinationObject as ChangesetInfo, bw);

            bw.WriteBool(link.BaseObject != null);
            
            if (link.BaseObject == null)
                return;

            mSerializator.SerializeChangesetInfo(link.BaseObject as ChangesetInfo, bw);
        }

        RevisionMerge Read(PlasticBinaryReader br,
            Dictionary<long, MergeLinkRealizationInfo> links)
        {
            RevisionMerge result = new RevisionMerge();
            result.SrcRevId = br.ReadInt64();
            result.DstRevId = br.ReadInt64();
            result.Type = (MergeChangeType)br.ReadInt16();

            long linkId = br.ReadInt64();
            // An id missing from the table leaves Link null. This is the case for links that
            // GetLinks left out because they had no name and no source or destination.
            links.TryGetValue(linkId, out result.Link);
            return result;
        }

        MergeLinkRealizationInfo Read(PlasticBinaryReader br)
        {
            MergeLinkRealizationInfo linkInfo = new MergeLinkRealizationInfo();

            mSerializator.DeserializeRepObjectInfo(linkInfo, br);

            // An Id of -5 after the repository object info ends the read here and returns null,
            // without reading the other link fields.
            if (linkInfo.Id == -5)
            {
                return null;
            }

            linkInfo.IdLink = br.ReadInt64();
            linkInfo.LinkName = br.ReadString();

            linkInfo.SourceObject =
                mSerializator.DeserializeChangesetInfo(br) as ChangesetInfo;

            linkInfo.DestinationObject = 
                mSerializator.DeserializeChangesetInfo(br) as ChangesetInfo;

            // The presence flag written by Write decides whether a base changeset follows.
            if (br.ReadBoolean())
                linkInfo.BaseObject = 
                    mSerializator.DeserializeChangesetInfo(br) as ChangesetInfo;

            return linkInfo;
        }

        ICollection<LinkRealizationInfo> GetLinks()
        {
            Dictionary<long, LinkRealizationInfo> linksCache =
                new Dictionary<long, LinkRealizationInfo>();

            foreach (RevisionMerge revMerge in Data)
            {
                // A link with an empty name and neither a source nor a destination is left out of
                // the table, so its merges read back with a null Link.
                if (string.IsNullOrEmpty(revMerge.Link.LinkName) && 
                    revMerge.Link.SourceObject == null && 
                    revMerge.Link.DestinationObject == null)
                    continue;

                // A link shared by several merges is kept once, under its first occurrence.
                if (linksCache.ContainsKey(revMerge.Link.Id))
                    continue;

                linksCache.Add(revMerge.Link.Id, revMerge.Link);
            }

            return linksCache.Values;
        }

        RevisionMerge[] mData = null;

        SerializedObjectManager mSerializator =
            new SerializedObjectManager(null, false, false);
    }
}
