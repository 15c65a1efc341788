/*
 * Handles "reset <ref>" commands in a fast-import stream. When the next line is "from :N" and the
 * ref is under refs/tags/, it records a Tag pointing at mark N with an empty comment. Otherwise
 * the last tag is null. The reader is left on the first line after the consumed command lines.
 */
using System;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class ResetTagReader : CommandReader
    {
        internal ResetTagReader(MarkReader markReader)
        {
            mMarkReader = markReader;
        }

        internal override bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith(RESET_WITH_SPACE))
                return false;

            CommandProcessed(reader.GetCurrentLine());

            string refLine = reader.GetCurrentLine().Substring(RESET_WITH_SPACE.Length);

            // GetNextLine advances the reader. Without a "from" line, that next line stays current
            // for the other command readers.
            if (!reader.GetNextLine().StartsWith(FROM_WITH_PARAM))
            {
                mLastTag = null;
                return true;
            }

            // A non-tag ref gives a null tag, but its "from" line is still consumed below.
            mLastTag = GetResetTag(refLine, reader);

            CommandProcessed(reader.GetCurrentLine()); // 'from' line

            reader.GetNextLine();

            return true;
        }

        Tag GetResetTag(string refLine, ImportFileReader reader)
        {
            if (!refLine.StartsWith(TAGS_FQ_PREFIX))
                return null;

            Tag tag = new Tag();
            tag.Name = refLine.Substring(TAGS_FQ_PREFIX.Length).Trim();

            // Can still fail when the mark after "from :" is not a valid integer.
            if (!mMarkReader.ProcessFrom(reader))
            {
                throw new Exception(
                    string.Format("Error trying to read the from on a tag block. [{0}]",
                    reader.GetCurrentLine()));
            }

            tag.CsetMark = mMarkReader.GetLastMark();
            tag.Comment = string.Empty;

            return tag;
        }

        internal Tag GetLastTag()
        {
            return mLastTag;
        }

        Tag mLastTag;

        MarkReader mMarkReader;

        const string RESET_WITH_SPACE = "reset ";
        const string FROM_WITH_PARAM = "from :";
        const string TAGS_FQ_PREFIX = "refs/tags/";
    }
}
