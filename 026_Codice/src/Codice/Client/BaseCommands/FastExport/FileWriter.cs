using System;
using System.IO;
using System.Text;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// Writes the fast-export stream: ASCII commands, UTF-8 text and raw data, with "\n" as the
    /// end of line.
    /// </summary>
    internal class FileWriter : IDisposable
    {
        internal FileWriter(Stream stream)
        {
            mStream = stream;
        }

        internal void Write(string text)
        {
            WriteBytes(Encoding.ASCII.GetBytes(text));
        }

        internal void WriteUTF8(string text)
        {
            WriteBytes(Encoding.UTF8.GetBytes(text));
        }

        internal void WriteEOL()
        {
            mStream.WriteByte((byte)'\n');
        }

        internal void WriteLine(string text)
        {
            WriteUTF8(text);
            WriteEOL();
        }

        internal void WriteLineFormatted(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        /// <summary>
        /// Writes "prefix" followed by the UTF-8 byte count of the content, a new line and the
        /// content itself.
        /// </summary>
        internal void WriteSizeUTF8(string prefix, string content)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            WriteLine(prefix + data.Length);
            WriteBytes(data);
        }

        internal void CopyStream(Stream source)
        {
            source.CopyTo(mStream);
        }

        internal void Flush()
        {
            mStream.Flush();
        }

        public void Dispose()
        {
            mStream.Dispose();
        }

        void WriteBytes(byte[] data)
        {
            mStream.Write(data, 0, data.Length);
        }

        readonly Stream mStream;
    }
}
