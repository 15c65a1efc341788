using System.Data;
using System.IO;

using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// A query result DataSet on the wire: a null flag, then the set as XML with its schema, so
    /// the tables, columns and their types come back as they were.
    /// </summary>
    public static class DataSetSerializer
    {
        public static void SerializeDataSet(DataSet dataSet, PlasticBinaryWriter writer)
        {
            writer.WriteBool(dataSet == null);

            if (dataSet == null)
                return;

            using (StringWriter xml = new StringWriter())
            {
                dataSet.WriteXml(xml, XmlWriteMode.WriteSchema);
                writer.WriteString(xml.ToString());
            }
        }

        public static DataSet DeserializeDataSet(PlasticBinaryReader reader)
        {
            if (reader.ReadBoolean())
                return null;

            DataSet result = new DataSet();

            using (StringReader xml = new StringReader(reader.ReadString()))
                result.ReadXml(xml, XmlReadMode.ReadSchema);

            return result;
        }
    }
}
