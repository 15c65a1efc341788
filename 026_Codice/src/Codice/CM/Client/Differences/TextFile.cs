/*
 * Loads a file as a list of TextLine objects. Raw bytes are split at CR, LF and CRLF, each line
 * keeps its ending bytes, and zero bytes paired with those characters in two-byte layouts are
 * handled too. Reading either records every byte and hashes them afterwards, or takes a hash
 * supplied by the caller. Lines can then be inserted, replaced and removed, and SaveAs writes them
 * back, adding a line ending to any line that lacks one. Encoding and comparison method changes
 * are pushed to every stored line.
 */
namespace Codice.CM.Client.Differences
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class TextFile : GenericFile
    {
        public TextFile(Encoding encoding)
        {
            mEncoding = encoding;
        }

        public TextFile(ComparisonMethodTypes comparisonMethod, Encoding encoding)
        {
            mComparisonMethod = comparisonMethod;
            mEncoding = encoding;
        }

        public TextFile(string fileName, ComparisonMethodTypes comparisonMethod, Encoding encoding)
        {
            mComparisonMethod = comparisonMethod;
            mEncoding = encoding;
            BinaryReadComplete(fileName);
        }

        public TextFile(string fileName, byte[] fileHash, ComparisonMethodTypes comparisonMethod, Encoding encoding)
        {
            mComparisonMethod = comparisonMethod;
            mEncoding = encoding;
            BinaryReadComplete(fileName, fileHash);
        }

        public Encoding Encoding
        {
            get { return mEncoding; }
            set
            {
                if (mEncoding == value)
                    return;

                // Only the encoding used to turn content back into bytes changes; text already
                // decoded with the old encoding is kept as it is.
                mEncoding = value;

                foreach (TextLine line in mLines)
                    line.SetEncoding(mEncoding);
            }
        }

        public ComparisonMethodTypes ComparisonMethod
        {
            get { return mComparisonMethod; }
            set
            {
                if (mComparisonMethod == value)
                    return;

                mComparisonMethod = value;

                // Each line clears its cached comparison hash, so later equality checks use the
                // new method.
                foreach (TextLine line in mLines)
                    line.SetComparisonMethodType(mComparisonMethod);
            }
        }

        /// <summary>
        /// Reads with byte recording on, hashes every byte read, preamble included, and then drops
        /// the buffer so that only the hash is kept.
        /// </summary>
        public void BinaryReadComplete(string fileName)
        {
            BinaryReadComplete(fileName, true);
            mHash = HashAlgorithmProvider.GetHashAlgorithm().ComputeHash(mSourceData);
            mSourceData = null;
        }

        /// <summary>
        /// The caller supplies the hash, so no bytes are recorded; a null hash throws before the
        /// file is opened.
        /// </summary>
        public void BinaryReadComplete(string fileName, byte[] fileHash)
        {
            if (fileHash == null)
            {
                throw new Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.NullFileHash));
            }
            mHash = fileHash;
            BinaryReadComplete(fileName, false);
        }

        /// <summary>
        /// Sets a flag that the read loop checks before each byte, leaving the lines completed so
        /// far in place.
        /// </summary>
        public void Cancel()
        {
            mbCanceled = true;
        }

        #region IDataElementSource Members

        public override int Size
        {
            get { return mSize; }
        }

        public override int NumElements
        {
            get { return mLines.Count; }
        }

        public virtual byte[] GetRawContent(int index, bool includeEncodingPreamble)
        {
            if (index < mLines.Count)
            {
                return mLines[index].GetRawContent(includeEncodingPreamble, string.Empty);
            }

            return null;
        }

        public virtual string GetString(int index)
        {
            if (index >= mLines.Count || index < 0)
                return null;

            TextLine line = mLines[index];
            return (line != null) ? line.Content : null;
        }

        /// <summary>
        /// Joins lines from startIndex up to but not including endIndex, putting a forced line
        /// ending after each line that has none except the last one. An empty range gives an empty
        /// string.
        /// </summary>
        public virtual string GetContent(int startIndex, int endIndex)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = startIndex; i < endIndex; i++)
            {
                string line = this.GetString(i);

                sb.Append(line);
                if (i != endIndex - 1)
                    sb.Append(GetForcedEolForFileLine(this, i));
            }

            return sb.ToString();
        }

        /// <summary>
        /// A line that already ends in CR or LF needs nothing. Otherwise the previous line's ending
        /// is reused, which is empty if that line has none either. The first line borrows the next
        /// line's ending, or Environment.NewLine when that line has none.
        /// </summary>
        static string GetForcedEolForFileLine(TextFile file, int line)
        {
            if (TextLine.HasEol(file.GetString(line)))
                return string.Empty;

            if (line != 0)
                return TextLine.GetEolFromString(file.GetString(line - 1)); ;

            // First line
            string nextFileLine = file.GetString(line + 1);
            return TextLine.HasEol(nextFileLine) ? TextLine.GetEolFromString(nextFileLine) : Environment.NewLine;
        }

        public override object GetElement(int index)
        {
            if (index < mLines.Count)
            {
                return mLines[index];
            }
            return "";
        }

        /// <summary>
        /// Counts leading white space only under the two white-space-ignoring methods. For a line
        /// whose string form is "   x" the result is 3; under any other method it is 0.
        /// </summary>
        public int GetTrimmedWhiteSpacesCount(int line)
        {
            if ((this.ComparisonMethod != ComparisonMethodTypes.IgnoreWhiteSpaces)
                && (this.ComparisonMethod != ComparisonMethodTypes.IgnoreEolWhiteSpaces))
                return 0;
            else
                return GetElement(line).ToString().Length - GetElement(line).ToString().TrimStart().Length;
        }

        #endregion

        #region ISpaceInsertion Members

        /// <summary>
        /// New lines take the file's current comparison method and encoding; the returned value is
        /// the new line's index.
        /// </summary>
        public int AddLine(string line)
        {
            mLines.Add(new TextLine(line, mComparisonMethod, mEncoding));
            return mLines.Count - 1;
        }

        /// <summary>
        /// Only the content is copied, so the new line uses this file's method and encoding rather
        /// than those of the given line.
        /// </summary>
        public int AddLine(TextLine line)
        {
            mLines.Add(new TextLine(line.Content, mComparisonMethod, mEncoding));
            return mLines.Count - 1;
        }

        public void InsertLine(int position, string line)
        {
            TextLine nLine = new TextLine(line, mComparisonMethod, mEncoding);

            if (position == mLines.Count)
            {
                AddLine(line);
            }
            else
            {
                mLines.Insert(position, nLine);
            }
        }

        public void ReplaceLine(int position, string line)
        {
            mLines[position] = new TextLine(line, mComparisonMethod, mEncoding);
        }

        /// <summary>
        /// Replaces the inclusive range initialPosition..endPosition with the given lines, growing
        /// or shrinking the list as needed. Example: replacing 2..5 (four lines) with two lines
        /// overwrites 2 and 3, then removes twice at index 4. With six lines it overwrites 2..5 and
        /// inserts the rest at 6 and 7.
        /// </summary>
        public void ReplaceRange(int initialPosition, int endPosition,
            System.Collections.Specialized.StringCollection lines)
        {
            int numberOfRepeatedLines = endPosition - initialPosition + 1;

            if (numberOfRepeatedLines <= lines.Count)
            {
                int i = 0;

                for (; i < numberOfRepeatedLines; i++)
                {
                    mLines[initialPosition++] =
                        new TextLine(lines[i], mComparisonMethod, mEncoding);
                }

                for (; i < lines.Count; i++)
                {
                    mLines.Insert(initialPosition++,
                        new TextLine(lines[i], mComparisonMethod, mEncoding));
                }
                return;
            }

            int j = 0;

            for (; j < lines.Count; j++)
            {
                mLines[initialPosition++] =
                    new TextLine(lines[j], mComparisonMethod, mEncoding);
            }

            for (; j < numberOfRepeatedLines; j++)
            {
                // Each removal shifts the following lines down, so the same index is removed
                // repeatedly.
                mLines.RemoveAt(initialPosition);
            }
        }

        #endregion

        #region ISpaceReductor Members

        public void RemoveLine(int position)
        {
            mLines.RemoveAt(position);
        }

        public void RemoveLines(int position, int numLines)
        {
            for (int i = 0; i < numLines; i++)
            {
                mLines.RemoveAt(position);
            }
        }

        #endregion

        /// <summary>
        /// Core reader. With bBuildBuffer the buffer is sized to the file length and mSize counts
        /// bytes as they are read; without it mSize is the file length at once. After any preamble,
        /// bytes go into a reused line buffer and ProcessEndOfLine closes lines. Bytes left after
        /// the last ending become the final line.
        /// </summary>
        void BinaryReadComplete(string fileName, bool bBuildBuffer)
        {
            FileStream fs = new FileStream(
                    fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (fs == null)
                return;

            BufferedStream br = new BufferedStream(fs, DIFF_STREAM_BUFFER_SIZE);

            try
            {
                if (bBuildBuffer)
                {
                    mSourceData = new byte[(int)fs.Length];
                    mSize = 0;
                }
                else
                {
                    mSize = (int)fs.Length;
                }

                ProcessEncodingPreamble(br, bBuildBuffer);

                byte[] line = new byte[LINE_BUFFER_INITIAL_SIZE];

                int linePosition = 0, readedByte;
                while ((readedByte = ReadByte(br, bBuildBuffer)) != -1)
                {
                    if (mbCanceled)
                        return;

                    AppendByteToLine((byte)readedByte, linePosition++, ref line);

                    // Returns 0 after a line was added, or the current length when the byte ended
                    // nothing. It returns -1 when look-ahead reached the end of the stream, after
                    // storing the last line.
                    linePosition = ProcessEndOfLine(
                        readedByte, linePosition, bBuildBuffer, br, ref line);

                    if (linePosition == -1)
                        return;
                }

                // A file ending in a line ending leaves nothing pending, so no empty trailing line
                // is added.
                if (linePosition == 0)
                    return;

                AddLine(new TextLine(line, linePosition, mComparisonMethod, mEncoding));
            }
            finally
            {
                br.Close();
                fs.Close();
            }
        }

        int ReadByte(BufferedStream br, bool bBuildBuffer)
        {
            int readedByte = br.ReadByte();

            if (!bBuildBuffer || readedByte == -1)
                return readedByte;

            mSourceData[mSize] = (byte)readedByte;
            mSize++;

            return readedByte;
        }

        /// <summary>
        /// Positions grow one at a time, so a single doubling is always enough, and ref lets the
        /// caller keep the larger buffer. Example: writing position 2048 into the initial 2048-byte
        /// buffer first doubles it to 4096.
        /// </summary>
        void AppendByteToLine(
            byte readedByte,
            int position,
            ref byte[] lineBuffer)
        {
            if (position >= lineBuffer.Length)
            {
                lineBuffer = ReDim(lineBuffer);
            }

            lineBuffer[position] = readedByte;
        }

        /// <summary>
        /// When the file starts with the encoding's preamble, those bytes are consumed and never
        /// reach a line. On the first byte that differs, the stream is rewound to 0 so the bytes
        /// are read again as content. In recording mode mSize is also reset, so they are recorded
        /// again from the start.
        /// </summary>
        void ProcessEncodingPreamble(BufferedStream br, bool bBuildBuffer)
        {
            byte[] encodingPreamble = GetEncodingPreamble();

            if (encodingPreamble.Length == 0)
                return;

            for (int i = 0; i < encodingPreamble.Length; i++)
            {
                int readedByte = ReadByte(br, bBuildBuffer);

                if (readedByte == -1)
                    return;

                if ((byte)readedByte != encodingPreamble[i])
                {
                    br.Position = 0;

                    if (!bBuildBuffer)
                        return;

                    mSize = 0;
                    return;
                }
            }
        }

        /// <summary>
        /// linePosition is the byte count of the current line including readedByte, and ending
        /// bytes stay in the line. An LF at an even count ends a 0-then-LF pair, so the line
        /// closes. At an odd count the next byte is read, and a zero completes an LF-then-0 pair.
        /// Any other look-ahead byte closes the line at the LF and starts the next line. That byte
        /// is checked again recursively, since it may be CR or LF itself.
        /// </summary>
        int ProcessEndOfLine(
            int readedByte,
            int linePosition,
            bool bBuildBuffer,
            BufferedStream br,
            ref byte[] lineBuffer)
        {
            int testByte;

            switch (readedByte)
            {
                case 10: //0xA
                    if ((linePosition % 2) == 0)
                    {
                        AddLine(new TextLine(
                            lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        return 0;
                    }

                    testByte = ReadByte(br, bBuildBuffer);

                    if (testByte == 0)
                    {
                        AppendByteToLine((byte)testByte, linePosition++, ref lineBuffer);
                        AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        return 0;
                    }

                    AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));

                    if (testByte == -1)
                    {
                        return -1;
                    }

                    AppendByteToLine((byte)testByte, 0, ref lineBuffer);
                    return ProcessEndOfLine(testByte, 1, bBuildBuffer, br, ref lineBuffer);

                // CR looks ahead one byte. End of stream closes the line, and LF forms CRLF. Any
                // other non-zero byte closes the line and starts the next one, as with LF.
                case 13: //0xD
                    testByte = ReadByte(br, bBuildBuffer);

                    if (testByte == -1)
                    {
                        AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        return -1;
                    }
                    if (testByte == 10) //0xA
                    {
                        AppendByteToLine((byte)testByte, linePosition++, ref lineBuffer);
                        AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        return 0;
                    }
                    if (testByte != 0)
                    {
                        AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        AppendByteToLine((byte)testByte, 0, ref lineBuffer);
                        return ProcessEndOfLine(testByte, 1, bBuildBuffer, br, ref lineBuffer);
                    }

                    //Here we are in the TestByteIsZero case 

                    bool bIsAtStartOfBuffer = ((linePosition % 2) == 0);
                    // A zero after CR signals a two-byte layout. At an even count the CR was the
                    // second byte of a 0-then-CR pair, so this zero starts the next pair and is
                    // held back. At an odd count it completes a CR-then-0 pair and is appended.
                    if (!bIsAtStartOfBuffer)
                    {
                        AppendByteToLine((byte)testByte, linePosition++, ref lineBuffer);
                    }

                    int testByteNext = ReadByte(br, bBuildBuffer); //1ª or 2ª 0(it's the second zero)
                    // Bytes 0, CR, 0, LF close a line holding a full two-byte CRLF. In the CR, 0,
                    // LF layout, the byte after LF is also appended to complete its pair.
                    if (testByteNext == 10) //0xA
                    {
                        if (bIsAtStartOfBuffer)
                        {
                            AppendByteToLine((byte)testByte, linePosition++, ref lineBuffer);
                            AppendByteToLine((byte)testByteNext, linePosition++, ref lineBuffer);
                            AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                            return 0;
                        }

                        AppendByteToLine((byte)testByteNext, linePosition++, ref lineBuffer);
                        int testNext = ReadByte(br, bBuildBuffer); //1ª or 2ª 0(it's the second zero)
                        if (testNext == -1)
                        {
                            AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                            return 0;
                        }
                        AppendByteToLine((byte)testNext, linePosition++, ref lineBuffer);
                        AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                        return 0;
                    }

                    // No LF follows, so the line closes at the CR. A held-back zero becomes the
                    // first byte of the new line, then the look-ahead byte is added and checked
                    // again.
                    AddLine(new TextLine(lineBuffer, linePosition, mComparisonMethod, mEncoding));
                    if (testByteNext == -1)
                    {
                        return -1;
                    }

                    linePosition = 0;
                    if (bIsAtStartOfBuffer)
                    {
                        AppendByteToLine((byte)testByte, linePosition++, ref lineBuffer);
                    }
                    AppendByteToLine((byte)testByteNext, linePosition++, ref lineBuffer);
                    return ProcessEndOfLine(testByteNext, linePosition, bBuildBuffer, br, ref lineBuffer);
            }

            return linePosition;
        }

        static byte[] ReDim(byte[] initialArray)
        {
            byte[] newArray = new byte[initialArray.Length * 2];
            Array.Copy(initialArray, newArray, initialArray.Length);
            return newArray;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. Null and deleted lines are skipped, and the
        /// preamble is requested only for index 0. Every line but the last gets a forced ending
        /// when it has none.
        /// </summary>
        public override void SaveAs(string fileName)
        {
            using (FileStream savedFileStream = new FileStream(
                fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                for (int i = 0; i < mLines.Count; i++)
                {
                    TextLine textLine = mLines[i];

                    if (textLine == null)
                        continue;

                    if (textLine.IsDeleted)
                        continue;

                    //The last line does not contain the forced eol
                    string forcedEol = (i < mLines.Count - 1)
                        ? GetForcedEolForFileLine(this, i) : string.Empty;

                    byte[] lineContent = textLine.GetRawContent(i == 0, forcedEol);

                    savedFileStream.Write(lineContent, 0, lineContent.Length);
                }
            }
        }

        private byte[] GetEncodingPreamble()
        {
            return (mEncoding != null)
                ? mEncoding.GetPreamble() : new byte[0];
        }

        List<TextLine> mLines = new List<TextLine>();

        //If diff is canceled, the rest of the lines are not readed
        bool mbCanceled = false;

        /// <summary>
        /// Byte count of the file: taken from its length up front, or counted during a recording
        /// read.
        /// </summary>
        int mSize;
        ComparisonMethodTypes mComparisonMethod;
        Encoding mEncoding;

        public const int LINE_BUFFER_INITIAL_SIZE = 2048;
        const int DIFF_STREAM_BUFFER_SIZE = 4 * 1024 * 1024;
    }
}
