/*
 * Orders annotate entries by their Content string, using the culture-sensitive string.Compare, and
 * places null entries before any non-null one; two nulls compare as equal.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Annotate
{
    class DirectoriesEntriesComparer : IComparer<AnnotateInfo>
    {
        public int Compare(AnnotateInfo x, AnnotateInfo y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }

            return string.Compare(x.Content, y.Content);
        }
    }
}
