/*
 * Base class for objects that the runtime serializer stores as a single byte array under the name
 * "data". GetObjectData runs the subclass's Serialize into memory and stores the bytes, compressed
 * when CompressData is set. The deserialization constructor uncompresses those bytes and gives
 * Deserialize a reader over them. An object flagged for sink serialization stores null instead,
 * and the constructor then calls Deserialize(null).
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Text;

using Codice.LogWrapper;
using Codice.Utils.Buffers;


namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public abstract class SerializationBase : ISerializable
    {
        public abstract void Serialize(PlasticBinaryWriter writer);
        public abstract void Deserialize(PlasticBinaryReader reader);

        protected bool mbSerializeOnSink = false;
        protected static readonly ILog mLog = LogManager.GetLogger("Serialization");

        public SerializationBase()
        {
            // Each new instance copies the static SinkSerialization value here, so changing the
            // static later does not affect existing objects.
            mbSerializeOnSink = SinkSerialization;
        }

        #region ISerializable Members

        /// <summary>
        /// Populate the <see cref="SerializationInfo"/> with data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(
            System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            if (mbSerializeOnSink)
            {
                info.AddValue(SERIALIZATION_INFO_NAME_VALUE, null);
                return;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                PlasticBinaryWriter bw =
                    new PlasticBinaryWriter(ms, Encoding.Unicode);
                Serialize(bw);

                // Nothing was written, so the raw stream buffer is stored without compression.
                if (ms.Position == 0)
                {
                    info.AddValue(SERIALIZATION_INFO_NAME_VALUE, ms.GetBuffer());
                    return;
                }

                byte[] buffer = null;
                if (CompressData)
                {
                    // Only the first Position bytes are passed, because GetBuffer can return an
                    // array larger than what was written.
                    buffer = mCompressor.Compress(ms.GetBuffer(), ms.Position);
                }
                else
                {
                    // Copies exactly the written bytes, for the same reason.
                    buffer = new byte[ms.Position];
                    Buffer.BlockCopy(ms.GetBuffer(), 0, buffer, 0, buffer.Length);
                }
                info.AddValue(SERIALIZATION_INFO_NAME_VALUE, buffer);

                bw.Close();
            }
        }
        #endregion

        /// <summary>
        /// Initialize an instance of this class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        protected SerializationBase(
            SerializationInfo info,
            StreamingContext context)
        {
            byte[] data = (byte[])info.GetValue(SERIALIZATION_INFO_NAME_VALUE, typeof(byte[]));
            if (data == null)
            {
                Deserialize(null);
                return;
            }

            byte[] deflated;
            int deflatedLength;
            bool isDeflated =
                mCompressor.Uncompress(data, data.Length,
                    true, out deflated, out deflatedLength);

            try
            {
                using (MemoryStream ms = new MemoryStream(deflated))
                {
                    PlasticBinaryReader br = new PlasticBinaryReader(
                        ms, Encoding.Unicode);

                    // When the decoded stream is empty, Deserialize is skipped and the fields keep
                    // their defaults.
                    if (CanRead(br))
                    {
                        Deserialize(br);
                    }
                }
            }
            finally
            {
                // The uncompressed buffer goes back to the shared pool only when Uncompress
                // reported decompression into a non-empty buffer.
                if (deflatedLength > 0 && isDeflated)
                {
                    FlexibleBufferPool.Shared.ReturnBuffer(deflated);
                }
            }
        }

        /// <summary>
        /// Returns false at end of stream, or when peeking throws, in which case the failure is
        /// logged at info level.
        /// </summary>
        public static bool CanRead(PlasticBinaryReader reader)
        {
            try
            {
                return reader.PeekByte() != -1;
            }
            catch (Exception e)
            {
                mLog.InfoFormat("PeekByte failed: {0}", e.Message);
                return false;
            }
        }
        const string SERIALIZATION_INFO_NAME_VALUE = "data";

        private static Compression mCompressor = new Compression();

        /// <summary>
        /// Process-wide switches: CompressData controls compression on write, and SinkSerialization
        /// sets the initial sink flag of new instances.
        /// </summary>
        public static bool CompressData = true;
        public static bool SinkSerialization = false;
    }
}
