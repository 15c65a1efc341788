/*
 * Immutable pairing of an item path with the exception raised for it.
 */
using System;

namespace Codice.Client.Commands
{
    public class ItemError
    {
        public readonly string Path;
        public readonly System.Exception Error;

        public ItemError(string path, System.Exception error)
        {
            Path = path;
            Error = error;
        }
    }
}
