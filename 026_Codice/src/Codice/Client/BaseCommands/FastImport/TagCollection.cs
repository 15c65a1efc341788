/*
 * Accumulates parsed tags in the order they are added.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.FastImport
{
    class TagCollection
    {
        internal void AddTag(Tag t)
        {
            mTags.Add(t);
        }

        List<Tag> mTags = new List<Tag>();
    }
}
