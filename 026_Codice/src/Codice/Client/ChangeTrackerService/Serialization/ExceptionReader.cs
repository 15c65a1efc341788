/*
 * Reads an exception sent by another process as a 32-bit byte count followed by that many bytes of
 * binary-formatter data, then deserializes the bytes through a binder that rejects every type
 * except exceptions and the dictionary behind an exception's Data.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class ExceptionReader
    {
        public static Exception Read(BinaryReader reader)
        {
            StreamingContext context = new StreamingContext(StreamingContextStates.Remoting, null);
            BinaryFormatter formatter = new BinaryFormatter(null, context);
            // Simple style binds assemblies by name without requiring an exact version match.
            formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
            formatter.Binder = new ExceptionBinder();

            int byteCount = reader.ReadInt32();

            byte[] bytes = new byte[byteCount];
            int totalBytesRead = 0;
            // Read may return fewer bytes than asked, so this loops until the buffer fills; for a
            // count of 10, reads of 6 then 4 finish it, and a zero return means the stream ended
            // early.
            while (totalBytesRead < byteCount)
            {
                int bytesRead = reader.Read(bytes, totalBytesRead, byteCount - totalBytesRead);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
                totalBytesRead += bytesRead;
            }

            using (MemoryStream mem = new MemoryStream(bytes))
            {
                return (Exception)formatter.Deserialize(mem);
            }
        }

        /// <summary>
        /// Lets the formatter build exceptions and the dictionary that holds an exception's Data,
        /// and no other type: the payload comes from another process.
        /// </summary>
        class ExceptionBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false yields null for unknown types, which then reach the exception
                // below.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);

                if (type != null
                    && (typeof(Exception).IsAssignableFrom(type)
                        || type == mDataType || type.DeclaringType == mDataType))
                    return type;

                throw new SerializationException(
                    string.Format("The type {0} is not an exception.", typeName));
            }

            /// <summary>
            /// Taken from a live exception's Data, so nested types of that dictionary also pass.
            /// </summary>
            static readonly Type mDataType = new Exception().Data.GetType();
        }
    }
}
