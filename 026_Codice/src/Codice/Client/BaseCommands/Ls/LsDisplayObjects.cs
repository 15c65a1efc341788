/*
 * Defines the data of ls output. LsDisplayObject is the input that describes one item, and
 * LsDisplayGenericObject is the row of strings that gets formatted or serialized. The rows are
 * grouped in LsDisplayGenericObjects, which serializes as the XML root LsResults with LsItem
 * elements.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Ls
{
    [System.Xml.Serialization.XmlType(TypeName = "LsResults")]
    public class LsDisplayGenericObjects
    {
        /// <summary>
        /// Rows are appended in the order items are printed and are written out in that order.
        /// </summary>
        public List<LsDisplayGenericObject> LsItems = new List<LsDisplayGenericObject>();
    }

    [System.Xml.Serialization.XmlType(TypeName = "LsItem")]
    public class LsDisplayGenericObject
    {
        public string Status;
        public string Name;
        public string CurrentPath;
        public string WkPath;
        public string Type;
        /// <summary>
        /// Location is padded for text output and excluded from the XML, as is NewLocation.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Location;
        public string Chmod;

        [System.Xml.Serialization.XmlIgnore]
        public string NewLocation;
        /// <summary>
        /// Being internal, Date is not picked up by XmlSerializer; XmlDate carries it as a string
        /// element named Date.
        /// </summary>
        internal System.DateTime Date;
        [System.Xml.Serialization.XmlElement("Date")]
        public string XmlDate
        {
            get
            {
                return XmlOutputSerializer.DateToString(Date);
            }
            set
            {
                // This keeps the xml output serialized as a "Date" element holding a string,
                // as it was before the Date field became a DateTime.
                // Ignore this. This is only needed for serialization purposes.
            }
        }
        /// <summary>
        /// Fields start as empty strings, so rows whose status leaves them unset print nothing for
        /// them rather than null.
        /// </summary>
        public string Size = string.Empty;
        public string FormattedSize = string.Empty;
        public string Changeset = string.Empty;
        public string Repository = string.Empty;
        public string Owner = string.Empty;
        public string Checkout = string.Empty;
        // New in 3.1:
        public string BrId = string.Empty;
        public string RevId = string.Empty;
        public string ParentRevId = string.Empty;
        public string ItemId = string.Empty;
        public string RepId = string.Empty;
        public string Server = string.Empty;
        public string SymlinkTarget = string.Empty;
        public string Hash = string.Empty;
        public string Branch = string.Empty;
        // New in 4.1
        public string Guid = string.Empty;
        public string ItemGuid = string.Empty;
        // New in 5.1
        public string TransformerRule = string.Empty;
    }

    public class LsDisplayObject
    {
        /// <summary>
        /// Status decides which fields are read: RevInfo, BrInfo and RepSpec for controlled items,
        /// and Type, Date and Size for private ones.
        /// </summary>
        public LsDisplayItemStatus Status;
        public long Size = 0;
        public string CurrentPath;
        public string Name;
        public string WorkspacePath;
        /// <summary>
        /// Chmod is converted to a Unix permission string for every status.
        /// </summary>
        public int Chmod;

        public Codice.CM.Common.RevisionInfo RevInfo;
        public BranchInfo BrInfo;
        public RepositorySpec RepSpec;
        public string SymlinkTarget;
        public System.Guid Guid;
        public System.Guid ItemGuid;

        // Private objects
        public string Type;
        public System.DateTime Date;

        public Client.Commands.TransformerRule.TransformerRule TransformerRule;
    }
}
