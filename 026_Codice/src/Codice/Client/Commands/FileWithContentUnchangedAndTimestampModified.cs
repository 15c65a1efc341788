/*
 * Immutable pair of a path and a UTC last-modified time, both readonly and set once in the
 * constructor.
 */
using System;

namespace Codice.Client.Commands
{
    public class FileWithContentUnchangedAndTimestampModified
    {
        public readonly string Path;
        public readonly DateTime LastModifiedUtc;

        public FileWithContentUnchangedAndTimestampModified(
            string path, DateTime lastModifiedUtc)
        {
            Path = path;
            LastModifiedUtc = lastModifiedUtc;
        }
    }
}
