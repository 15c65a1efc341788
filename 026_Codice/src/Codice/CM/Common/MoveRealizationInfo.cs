using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// MoveRealizationInfo describes moves that happen in a working changeset.
    /// </summary>
    [System.Serializable()]
    public class MoveRealizationInfo : RepObjectInfo
    {
        /// <summary>
        /// The moved item's id. Source and destination directory revisions and paths describe where
        /// it came from and where it went.
        /// </summary>
        public long ItemId;

        public RevisionInfo SrcDirRev;

        public string SrcCmPath;

        public RevisionInfo DstDirRev;

        public string DstCmPath;

    } //MoveRealizationInfo
} //namespace Codice.CM.Common
