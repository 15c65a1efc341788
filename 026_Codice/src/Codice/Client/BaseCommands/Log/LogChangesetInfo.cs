/*
 * Defines the XML shapes of a log result: a Changeset element that carries its changes as Item
 * elements. Dates and change types are kept in internal fields the serializer skips, and string
 * properties format them for output. Those properties have setters that do nothing, so reading the
 * XML back leaves the fields unset.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Log
{
    [XmlType(TypeName = "Changeset")]
    public class LogChangesetInfo
    {
        public long ObjId;
        public long ChangesetId;
        public string Branch;
        public string Comment;
        public string Owner;
        public Guid GUID;
        public List<LogChangeInfo> Changes;

        [XmlElement("Date")]
        public string XmlDate
        {
            get { return XmlOutputSerializer.DateToString(Date); }
            // The empty setter makes the property read/write, which XmlSerializer requires before
            // it will emit it.
            set { }
        }

        internal DateTime Date;
    }

    [XmlType(TypeName = "Item")]
    public class LogChangeInfo
    {
        /// <summary>
        /// These ids stay -1 unless assigned.
        /// </summary>
        public long RevId = -1;
        public long ParentRevId = -1;
        public long SrcParentItemId = -1;
        public long DstParentItemId = -1;

        public string Branch;
        public string RevNo;
        public string Owner;
        public string SrcCmPath;
        public string DstCmPath;

        [XmlElement("Date")]
        public string XmlDate
        {
            get { return XmlOutputSerializer.DateToString(Date); }
            set { }
        }

        [XmlElement("Type")]
        public string XmlType
        {
            get
            {
                switch (Type)
                {
                    case Codice.CM.Common.Merge.Difference.DiffNodeStatus.Added:
                        return "Added";
                    case Codice.CM.Common.Merge.Difference.DiffNodeStatus.Changed:
                        return "Changed";
                    case Codice.CM.Common.Merge.Difference.DiffNodeStatus.Deleted:
                        return "Deleted";
                    case Codice.CM.Common.Merge.Difference.DiffNodeStatus.Moved:
                        return "Moved";
                    // Any other status value serializes as "Unknown".
                    default:
                        return "Unknown";
                }
            }
            set { }
        }

        /// <summary>
        /// Reaches the XML only through the XmlType property.
        /// </summary>
        internal Codice.CM.Common.Merge.Difference.DiffNodeStatus Type;
        internal DateTime Date;
    }
}
