/*
 * Holds one row of workspace status output. It keeps raw values such as revision type, size,
 * similarity and modification time next to their printable strings, and it can be serialized to
 * XML.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class StatusChangeInfo
    {
        /// <summary>
        /// LastModified is excluded from XML and is written through this property as text. The
        /// empty setter lets the serializer accept the property and discard any value it reads
        /// back.
        /// </summary>
        [XmlElement("LastModified")]
        public string XmlLastModified
        {
            get { return XmlOutputSerializer.DateToString(LastModified); }
            set { }
        }

        public EnumRevisionType RevisionType;

        public string Type = String.Empty;
        public string TypeVerbose = String.Empty;

        public string Path = String.Empty;
        public string OldPath = String.Empty;

        public string PrintableMovedPath = String.Empty;

        public string MergesInfo = String.Empty;

        public double SimilarityPerUnit = 0;
        public string Similarity = String.Empty;

        public long Size = 0;
        public string PrintableSize = String.Empty;

        [XmlIgnore]
        public DateTime LastModified = new DateTime();
        public string PrintableLastModified = String.Empty;

        public delegate string GetField(StatusChangeInfo info);
        public delegate int GetFieldLength(StatusChangeInfo info);
    }
}
