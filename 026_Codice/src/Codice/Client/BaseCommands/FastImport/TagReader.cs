/*
 * Parses an annotated "tag <name>" block: a required "from :N" line, an optional tagger line
 * carrying the timestamp, and a required comment block read by CommentReader. The finished Tag is
 * added to the shared TagCollection and kept as the last tag. Any missing required line throws.
 */
using System;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class TagReader : CommandReader
    {
        internal TagReader(CommentReader commentReader, MarkReader markReader, TagCollection tagCollection)
        {
            mCommentReader = commentReader;
            mMarkReader = markReader;
            mTagCollection = tagCollection;
        }

        internal override bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith(TAG))
                return false;

            Tag tag = new Tag();
            
            string line = reader.GetCurrentLine();
            // The name is everything after "tag ", e.g. "tag v1.0" gives "v1.0".
            tag.Name = line.Substring((TAG + ' ').Length).Trim();
          
            CommandProcessed(reader.GetCurrentLine());

            line = reader.GetNextLine();

            // ProcessFrom reads the reader's new current line, which is the line just fetched.
            if (!mMarkReader.ProcessFrom(reader))
            {
                throw new Exception(
                    string.Format("Error trying to read the from on a tag block. [{0}]",
                    line));
            }

            tag.CsetMark = mMarkReader.GetLastMark();

            CommandProcessed(line); // from line

            line = reader.GetNextLine();

            if (reader.GetCurrentLine().StartsWith(TAGGER))
            {
                // Only the last two space-separated fields are used, because the name and email
                // before them may contain spaces, e.g. a line ending in "1700000000 +0100" passes
                // the seconds and the zone offset.
                string[] taggerArgs = line.Split(' ');

                // By default, the timestamp will be in seconds since the
                // epoch in UTC
                tag.UtcTicks = GetDateTimeFromGitRawTime(
                    taggerArgs[taggerArgs.Length - 2],
                    taggerArgs[taggerArgs.Length - 1]).Ticks;

                CommandProcessed(line);  // tagger line
                reader.GetNextLine();
            }

            // The current line is kept before CommentReader consumes it, so the error message and
            // CommandProcessed can report it.
            line = reader.GetCurrentLine();

            if (!mCommentReader.Process(reader))
            {
                throw new Exception(
                    string.Format("Error trying to read a comment but [{0}] found", line));
            }

            tag.Comment = mCommentReader.GetComment();

            CommandProcessed(line);

            mTagCollection.AddTag(tag);

            mLastTag = tag;
            return true;
        }

        internal Tag GetLastTag()
        {
            return mLastTag;
        }

        CommentReader mCommentReader;
        MarkReader mMarkReader;
        TagCollection mTagCollection;
        Tag mLastTag = null;

        const string TAG = "tag";
        const string TAGGER = "tagger";
    }
}
