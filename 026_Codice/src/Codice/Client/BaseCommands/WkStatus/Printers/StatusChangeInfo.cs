/*
 * Holds the printable and raw data for one change row, read by the table and legacy printers and
 * by XML output. Moved rows leave LastModified and PrintableLastModified at their defaults.
 */
using System;
using System.Xml.Serialization;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    [System.Reflection.Obfuscation(Exclude = true)]
    [Serializable]
    public class StatusChangeInfo
    {
        public string Type = string.Empty;
        public string TypeVerbose = string.Empty;
        public string Path = string.Empty;
        public string OldPath = string.Empty;
        public string PrintableMovedPath = string.Empty;
        public string MergesInfo = string.Empty;
        public double SimilarityPerUnit = 0.0;
        public string Similarity = string.Empty;
        public long Size = 0;
        public string PrintableSize = string.Empty;
        [XmlIgnore]
        public DateTime LastModified = new DateTime();
        /// <summary>
        /// XmlSerializer skips read-only properties, so the empty setter lets the date be written
        /// as a formatted string under the LastModified element while the DateTime field itself is
        /// ignored.
        /// </summary>
        [XmlElement("LastModified")]
        public string XmlLastModified { 
            get { return XmlOutputSerializer.DateToString(LastModified); }
            set { }
        }
        public string PrintableLastModified = string.Empty;
        public EnumRevisionType RevisionType;

        public delegate string GetField(StatusChangeInfo info);
        public delegate int GetFieldLength(StatusChangeInfo info);
    }
}
