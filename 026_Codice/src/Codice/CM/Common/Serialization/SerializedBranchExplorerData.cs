/*
 * Lets a DataSet of branch-explorer tables travel through .NET serialization as one "data" byte
 * array. GetObjectData calls Serialize, which writes the SEID dictionary first, then the table
 * count, then each table as its name, row count and row values in a fixed column order. The
 * deserialization constructor reads these back in the same order and rebuilds each table with
 * typed columns. Changeset rows refer to their owner by a key into the SEID dictionary, so SEIDs
 * must be read before any table. A small credentials wrapper hands its own reading and writing to
 * SerializedSecurityObjectManager.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Forms;
using Codice.Utils;
using Codice.LogWrapper;
using System.Globalization;


namespace Codice.CM.Common.Serialization
{
    #region Root Data structure

    [Serializable]
    public class SerializedBranchExplorerData : DataSet, ISerializable
    {
        /// <summary>
        /// Returns or replaces the same dictionary as the public mSeids field; setting it changes
        /// what SerializeSeids writes and where changeset owners are looked up.
        /// </summary>
        public Dictionary<long, SEID> Seids
        {
            get { return mSeids; }
            set { mSeids = value; }
        }

        #region Initializations

        public SerializedBranchExplorerData() : base()
        {
            // The logger is static and shared by all instances, so it is created only by the first
            // constructor that finds it unset.
            if (mLog == null)
                mLog = LogManager.GetLogger("BrEx");

            // Invariant culture keeps the DataSet's locale the same on every machine, whatever the
            // local regional settings.
            Locale = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Deserialization constructor: when the "data" entry is null, the object stays an empty
        /// DataSet with an empty SEID dictionary.
        /// </summary>
        public SerializedBranchExplorerData(SerializationInfo si, StreamingContext context) : base()
        {
            if (mLog == null)
                mLog = LogManager.GetLogger("BrEx");

            Locale = CultureInfo.InvariantCulture;

            byte[] bytes = si.GetValue("data", typeof(byte[])) as byte[];

            if (bytes != null)
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    PlasticBinaryReader reader = new PlasticBinaryReader(ms);
                    // Fills mSeids and Tables from the stream; the using block disposes the
                    // MemoryStream after the reader is closed.
                    Deserialize(reader);

                    reader.Close();
                }
            }
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Writes the whole DataSet as one byte array under the key "data", the same key the
        /// deserialization constructor reads.
        /// </summary>
        public override void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PlasticBinaryWriter writer = new PlasticBinaryWriter(ms);

                // Environment.TickCount is in milliseconds, so the logged duration is the
                // difference of two tick counts.
                long time = Environment.TickCount;

                Serialize(writer);

                info.AddValue("data", ms.GetBuffer());

                mLog.DebugFormat("BrEx serialization {0} ms, {1} bytes",
                    Environment.TickCount - time, ms.Length);

                writer.Close();
            }
        }

        #endregion

        #region Serialize & Deserialize

        /// <summary>
        /// Write order is SEID block, table count, then tables; Deserialize reads in exactly this
        /// order, so any change must be made on both sides.
        /// </summary>
        private void Serialize(PlasticBinaryWriter writer)
        {
            int nTables = Tables.Count;

            SerializeSeids(writer);

            writer.WriteInt32(nTables);

            for (int i = 0; i < nTables; i++)
                SerializeTable(writer, Tables[i]);
        }

        void SerializeSeids(PlasticBinaryWriter writer)
        {
            // Each entry is written as its Int64 key followed by the SEID body, preceded by the
            // entry count.
            writer.WriteInt32(Seids.Count);

            foreach (long seidId in Seids.Keys)
            {
                SEID seid = Seids[seidId];

                writer.WriteInt64(seidId);
                SerializedSecurityObjectManager.SerializeSEID(seid, writer);
            }
        }

        /// <summary>
        /// Reads the SEID block before the tables because DeserializeChangesets resolves owner keys
        /// against mSeids while building rows.
        /// </summary>
        void Deserialize(PlasticBinaryReader reader)
        {
            long time = Environment.TickCount;

            DeserializeSeids(reader);

            int nTables = reader.ReadInt32();

            for (int i = 0; i < nTables; i++)
                DeserializeTable(reader);

            mLog.DebugFormat("BrEx deserialization {0}ms",
                Environment.TickCount - time);
        }

        void DeserializeSeids(PlasticBinaryReader reader)
        {
            int nSeids = reader.ReadInt32();

            // Clearing first means the dictionary holds only what the stream contains; a key
            // repeated in the stream makes Add throw ArgumentException.
            mSeids.Clear();

            for (int i = 0; i < nSeids; i++)
            {
                long seidId = reader.ReadInt64();

                mSeids.Add(seidId, SerializedSecurityObjectManager.DeserializeSEID(reader));
            }
        }

        void SerializeTable(PlasticBinaryWriter writer, DataTable t)
        {
            writer.WriteString(t.TableName);
            // The row count is written here, and each Deserialize* method reads it back itself
            // after defining its columns.
            writer.WriteInt32(t.Rows.Count);

            // Only these four table names have row writers; rows are written in the column order
            // their matching Deserialize* method expects.
            switch (t.TableName)
            {
                case "Branches":
                    SerializeBranches(writer, t);
                    break;
                case "Changesets":
                    SerializeChangesets(writer, t);
                    break;
                case "Labels":
                    SerializeLabels(writer, t);
                    break;
                case "Links":
                    SerializeLinks(writer, t);
                    break;
            }
        }

        void DeserializeTable(PlasticBinaryReader reader)
        {
            // Each table is built from scratch with an invariant locale, like the DataSet, and
            // added to Tables only after all its rows are read.
            DataTable t = new DataTable();

            t.Locale = CultureInfo.InvariantCulture;
            t.TableName = reader.ReadString();

            switch (t.TableName)
            {
                case "Branches":
                    DeserializeBranches(reader, t);
                    break;
                case "Changesets":
                    DeserializeChangesets(reader, t);
                    break;
                case "Labels":
                    DeserializeLabels(reader, t);
                    break;
                case "Links":
                    DeserializeLinks(reader, t);
                    break;
            }

            Tables.Add(t);
        }

        void SerializeBranches(PlasticBinaryWriter writer, DataTable t)
        {
            foreach (DataRow dataRow in t.Rows)
            {
                // Branch rows: id, parent, head changeset, name, date as ticks, then the two GUID
                // halves.
                writer.WriteInt64(Convert.ToInt64(dataRow["BRID"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["BRPARENT"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["HEADCS"]));
                writer.WriteString(Convert.ToString(dataRow["BRNAME"]));
                // The date goes through ConvertDateTimeToTicks so a DateTime or a file-time long
                // both end up as DateTime ticks.
                writer.WriteInt64(
                    ConvertDateTimeToTicks(dataRow["BRDATE"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["GUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["GUIDLOW"]));
            }
        }

        void DeserializeBranches(PlasticBinaryReader reader, DataTable t)
        {
            t.Columns.Add("BRID", typeof(long));
            t.Columns.Add("BRPARENT", typeof(long));
            t.Columns.Add("HEADCS", typeof(long));
            t.Columns.Add("BRNAME", typeof(string));
            t.Columns.Add("BRDATE", typeof(DateTime));
            t.Columns.Add("GUIDHIGH", typeof(long));
            t.Columns.Add("GUIDLOW", typeof(long));

            int nRows = reader.ReadInt32();

            for (int i = 0; i < nRows; i++)
            {
                // Array elements must follow the column order above; each new DateTime is rebuilt
                // from ticks with Kind Unspecified.
                t.Rows.Add(new object[]{
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadString(),
                    new DateTime(reader.ReadInt64()),
                    reader.ReadInt64(),
                    reader.ReadInt64()});
            }
        }

        void SerializeChangesets(PlasticBinaryWriter writer, DataTable t)
        {
            foreach (DataRow dataRow in t.Rows)
            {
                writer.WriteInt64(Convert.ToInt64(dataRow["IOBJID"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["ICHANGESETID"]));
                // The owner value is written as a key into the SEID dictionary, not as the SEID
                // itself.
                writer.WriteInt64(Convert.ToInt64(dataRow["FIDOWNER"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["IPARENTID"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["FIDBRANCH"]));
                writer.WriteInt64(
                    ConvertDateTimeToTicks(dataRow["DTIMESTAMP"]));
                writer.WriteString(Convert.ToString(dataRow["SSERVER"]));
                writer.WriteString(Convert.ToString(dataRow["SREPOSITORY"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["IGUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["IGUIDLOW"]));
            }
        }

        void DeserializeChangesets(PlasticBinaryReader reader, DataTable t)
        {
            t.Columns.Add("IOBJID", typeof(long));
            t.Columns.Add("ICHANGESETID", typeof(long));
            // SEIDDATA replaces the FIDOWNER column: on reading, the owner key is looked up in
            // Seids and its Data is stored in this column.
            t.Columns.Add("SEIDDATA", typeof(string));
            t.Columns.Add("IPARENTID", typeof(long));
            t.Columns.Add("FIDBRANCH", typeof(long));
            t.Columns.Add("DTIMESTAMP", typeof(DateTime));
            t.Columns.Add("SSERVER", typeof(string));
            t.Columns.Add("SREPOSITORY", typeof(string));
            t.Columns.Add("IGUIDHIGH", typeof(long));
            t.Columns.Add("IGUIDLOW", typeof(long));

            int nRows = reader.ReadInt32();

            for (int i = 0; i < nRows; i++)
            {
                // A key missing from Seids makes the indexer throw KeyNotFoundException and stops
                // deserialization of the whole object.
                t.Rows.Add(new object[]{
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    Seids[reader.ReadInt64()].Data, // FIDOWNER
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    new DateTime(reader.ReadInt64()),
                    reader.ReadString(),
                    reader.ReadString(),
                    reader.ReadInt64(),
                    reader.ReadInt64()});
            }
        }

        void SerializeLabels(PlasticBinaryWriter writer, DataTable t)
        {
            foreach (DataRow dataRow in t.Rows)
            {
                writer.WriteInt64(Convert.ToInt64(dataRow["LBID"]));
                writer.WriteString(Convert.ToString(dataRow["LBNAME"]));
                // Label rows: id, name, date as ticks, changeset id, branch id and the two GUID
                // halves.
                writer.WriteInt64(ConvertDateTimeToTicks(dataRow["LBDATE"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["CSETID"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["BRID"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["GUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["GUIDLOW"]));
            }
        }

        void DeserializeLabels(PlasticBinaryReader reader, DataTable t)
        {
            t.Columns.Add("LBID", typeof(long));
            t.Columns.Add("LBNAME", typeof(string));
            t.Columns.Add("LBDATE", typeof(DateTime));
            t.Columns.Add("CSETID", typeof(long));
            t.Columns.Add("BRID", typeof(long));
            t.Columns.Add("GUIDHIGH", typeof(long));
            t.Columns.Add("GUIDLOW", typeof(long));

            int nRows = reader.ReadInt32();

            for (int i = 0; i < nRows; i++)
            {
                // The column order here must match the write order in SerializeLabels.
                t.Rows.Add(new object[]{
                    reader.ReadInt64(),
                    reader.ReadString(),
                    new DateTime(reader.ReadInt64()),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64()});
            }
        }

        void SerializeLinks(PlasticBinaryWriter writer, DataTable t)
        {
            foreach (DataRow dataRow in t.Rows)
            {
                // Link rows store the link, source and destination GUIDs as high/low pairs, then
                // the link name last.
                writer.WriteInt64(Convert.ToInt64(dataRow["LINKGUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["LINKGUIDLOW"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["SRCGUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["SRCGUIDLOW"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["DSTGUIDHIGH"]));
                writer.WriteInt64(Convert.ToInt64(dataRow["DSTGUIDLOW"]));
                writer.WriteString(Convert.ToString(dataRow["LINKNAME"]));
            }
        }

        void DeserializeLinks(PlasticBinaryReader reader, DataTable t)
        {
            t.Columns.Add("LINKGUIDHIGH", typeof(long));
            t.Columns.Add("LINKGUIDLOW", typeof(long));
            t.Columns.Add("SRCGUIDHIGH", typeof(long));
            t.Columns.Add("SRCGUIDLOW", typeof(long));
            t.Columns.Add("DSTGUIDHIGH", typeof(long));
            t.Columns.Add("DSTGUIDLOW", typeof(long));
            t.Columns.Add("LINKNAME", typeof(string));

            int nRows = reader.ReadInt32();

            for (int i = 0; i < nRows; i++)
            {
                // The six Int64 values fill the GUID columns in the order LINK, SRC, DST, each
                // high before low.
                t.Rows.Add(new object[]{
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadInt64(),
                    reader.ReadString()});
            }
        }

        /// <summary>
        /// A DateTime value gives its own ticks; any other value must be a boxed long, else the
        /// cast throws InvalidCastException.
        /// </summary>
        long ConvertDateTimeToTicks(object o)
        {
            if (o is DateTime)
                return ((DateTime)o).Ticks;

            // The long is taken as a Windows file time (100 ns steps since 1601-01-01 UTC); for
            // example file time 0 gives 504911232000000000 ticks.
            DateTime dt = DateTime.FromFileTimeUtc((long)o);

            return dt.Ticks;
        }

        #endregion

        /// <summary>
        /// Maps SEID keys to SEIDs; filled by DeserializeSeids and used both to write the SEID
        /// block and to resolve changeset owners.
        /// </summary>
        public Dictionary<long, SEID> mSeids = new Dictionary<long, SEID>();
        static ILog mLog;
    }

    #endregion

    #region Credentials

    [Serializable]
    public class SerializedCredentials : SerializationBase
    {
        /// <summary>
        /// Null until set by the public constructor or by Deserialize.
        /// </summary>
        public Credentials Data
        {
            get { return mData; }
        }

        /// <summary>
        /// Clears the mbSerializeOnSink flag inherited from SerializationBase.
        /// </summary>
        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        /// <summary>
        /// Both directions delegate to SerializedSecurityObjectManager, so the byte layout of
        /// credentials is defined there.
        /// </summary>
        public override void Serialize(PlasticBinaryWriter bw)
        {
            SerializedSecurityObjectManager.SerializeCredentials(mData, bw);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            mData = SerializedSecurityObjectManager.DeserializeCredentials(br);
        }

        #region Initializations

        /// <summary>
        /// Deserialization constructor; all work is passed to SerializationBase with the same info
        /// and context.
        /// </summary>
        protected SerializedCredentials(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Wraps existing credentials so Serialize can write them.
        /// </summary>
        public SerializedCredentials(Credentials data)
        {
            mData = data;
        }

        Credentials mData = null;

        #endregion
    }

    #endregion
}
