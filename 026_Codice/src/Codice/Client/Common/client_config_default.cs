/*
 * Element types for the extension, diff and merge tool, and trigger-variable arrays serialized
 * inside ClientConfigData.
 */
using System;
using System.Xml.Serialization;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    [XmlType("Extension")]
    public class ExtensionConfig
    {
        /// <summary>
        /// Written as an attribute of the Extension element, while SourceCodeFile is a child
        /// element.
        /// </summary>
        [XmlAttribute]
        public string AssemblyFile;
        public string SourceCodeFile;
    }

    public class ToolData
    {
        /// <summary>
        /// Omitted from the XML when it equals enDirectory.
        /// </summary>
        [System.ComponentModel.DefaultValue(EnumRevisionType.enDirectory)]
        public EnumRevisionType FileType;
        public string FileExtensions;
        public string[] Tools;
    }

    public class MergeToolData : ToolData
    {
    }

    public class DiffToolData : ToolData
    {
    }

    [Serializable]
    public class TriggerVariable
    {
       /// <summary>
       /// Both name and value are written as XML attributes rather than child elements.
       /// </summary>
       [XmlAttribute]
       public string name;
       [XmlAttribute]
       public string value;
    }
}
