/*
 * Writes objects as indented XML to the console or to a file, under the encoding and output file
 * taken from an XmlOutputConfig. The overloads differ in how the serializer is built: from the
 * plain type, with a custom root name, or also with chosen members of one type ignored. All of
 * them then share one private writing routine. The remaining helpers resolve an encoding name and
 * format dates for XML output using the configured date format.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class XmlOutputSerializer
    {
        /// <summary>
        /// An empty name returns null, which the writer later treats as Encoding.Default. Any
        /// failure to resolve the name becomes a CmException with code INVALID_ENCODING.
        /// </summary>
        public static Encoding GetEncoding(string encoding)
        {
            if (string.IsNullOrEmpty(encoding))
                return null;

            try
            {
                return Encoding.GetEncoding(encoding);
            }
            catch (Exception)
            {
                throw new CmException("INVALID_ENCODING", encoding);
            }
        }

        internal static void Serialize(
            XmlOutputConfig config,
            object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            Serialize(serializer, config, obj);
        }

        internal static void Serialize(
            XmlOutputConfig config,
            object obj,
            string rootName)
        {
            XmlSerializer serializer = new XmlSerializer(
                obj.GetType(),
                new XmlRootAttribute(rootName));

            Serialize(serializer, config, obj);
        }

        internal static void Serialize(
            XmlOutputConfig config,
            object obj,
            string rootName,
            Type typeToIgnore,
            string[] fieldsToIgnore)
        {
            // With no fields to ignore, this falls back to the root-name overload.
            if ((fieldsToIgnore == null) || (fieldsToIgnore.Length == 0))
            {
                Serialize(config, obj, rootName);
                return;
            }

            // One XmlIgnore attribute set is shared by every member named in fieldsToIgnore on
            // typeToIgnore, so those members are left out of the output.
            XmlAttributes attrs = new XmlAttributes();
            attrs.XmlIgnore = true;

            XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();

            foreach (string fieldToIgnore in fieldsToIgnore)
            {
                attrOverrides.Add(typeToIgnore, fieldToIgnore, attrs);
            }

            XmlSerializer serializer = new XmlSerializer(
                obj.GetType(),
                attrOverrides,
                new Type[] { },
                new XmlRootAttribute(rootName),
                string.Empty);

            Serialize(serializer, config, obj);
        }

        static void Serialize(
            XmlSerializer serializer,
            XmlOutputConfig config,
            object obj)
        {
            // An empty prefix mapped to an empty namespace stops XmlSerializer from adding the
            // default xsi and xsd declarations.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);

            Encoding enc = config.Encoding == null ? Encoding.Default : config.Encoding;

            XmlWriterSettings writerSettings = new XmlWriterSettings
            {
                Encoding = enc,
                Indent = true,
            };

            // When writing to the console with a non-default encoding, the console encoding is
            // switched to match the XML declaration. That setting stays in effect after the call
            // returns.
            if (!config.FlushToFile() && enc != Encoding.Default)
                Console.OutputEncoding = enc;

            // The writer is closed in finally even if serialization throws. A writer created over
            // Console.Out does not close Console.Out by default.
            XmlWriter xtw = CreateXmlWriter(config.OutputFile, writerSettings);

            try
            {
                serializer.Serialize(xtw, obj, ns);
                // A trailing newline ends the output cleanly.
                xtw.WriteWhitespace(Environment.NewLine);
            }
            finally
            {
                if (xtw != null)
                    xtw.Close();
            }
        }

        static XmlWriter CreateXmlWriter(string outputFile, XmlWriterSettings writerSettings)
        {
            // An empty path means console output.
            if (string.IsNullOrEmpty(outputFile))
                return XmlWriter.Create(Console.Out, writerSettings);

            return XmlWriter.Create(outputFile, writerSettings);
        }

        internal static bool IsXmlOutput(
            XmlOutputConfig xmlOutputConfig)
        {
            // The presence of a config alone selects XML mode.
            return xmlOutputConfig != null;
        }

        /// <summary>
        /// Invariant culture keeps separators and digits independent of the user's locale.
        /// </summary>
        internal static string DateToString(DateTime date)
        {
            string outputDateFormat = GetXmlOutputDateFormat();
            return date.ToString(outputDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Preference order: the client's OutputDateFormat, then FindOutputDateFormat, then the
        /// built-in default.
        /// </summary>
        static string GetXmlOutputDateFormat()
        {
            string outputDateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            if (!string.IsNullOrEmpty(outputDateFormat))
                return outputDateFormat;

            outputDateFormat = ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;

            if (!string.IsNullOrEmpty(outputDateFormat))
                return outputDateFormat;

            return XML_OUTPUT_FORMAT;
        }

        /// <summary>
        /// K writes "Z" for UTC values, a +hh:mm offset for local ones and nothing for unspecified
        /// ones.
        /// </summary>
        const string XML_OUTPUT_FORMAT = "yyyy-MM-ddTHH:mm:ssK";
    }
}
