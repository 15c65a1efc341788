using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A read-only index of explorer objects by their Guid, over a Dictionary or a SortedList the
    /// caller already built (the collection is wrapped, not copied). A Guid not in the index gives
    /// default(T) (null for the explorer's classes), so a reference to a missing object stays
    /// empty instead of failing.
    /// </summary>
    public class Indexed<T>
    {
        Indexed(IDictionary<Guid, T> items)
        {
            mItems = items;
        }

        public static Indexed<T> FromDictionary(Dictionary<Guid, T> items)
        {
            return new Indexed<T>(items);
        }

        public static Indexed<T> FromSortedList(SortedList<Guid, T> items)
        {
            return new Indexed<T>(items);
        }

        public int Count { get { return mItems.Count; } }

        public bool Contains(Guid guid)
        {
            return mItems.ContainsKey(guid);
        }

        public T Get(Guid guid)
        {
            T result;
            if (mItems.TryGetValue(guid, out result))
                return result;

            return default(T);
        }

        public T this[Guid guid] { get { return Get(guid); } }

        readonly IDictionary<Guid, T> mItems;
    }
}
