using System;

namespace Codice.CM.Client.Differences
{
    /// <summary>
    /// Collection of DiffItems.
    /// </summary>
	[Serializable()] 
    public class DiffCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Get the diffItem of the list who is at the given position
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ItemDiff this[int index]
        {
            get
            {
                // Throws if index is outside 0..Count-1.
                return (ItemDiff) List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Add an item into the list
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int Add(ItemDiff item)
        {
            return List.Add(item);
        }

        /// <summary>
        /// Add an item into the list
        /// </summary>
        /// <param name="baseLine"></param>
        /// <param name="line"></param>
        /// <param name="type"></param>
        /// <param name="newText"></param>
        /// <param name="oldText"></param>
        /// <returns></returns>
        public int Add (
            int baseLine, int line, DifferenceType type,
            string newText, string oldText)
        {
            return List.Add (new ItemDiff (baseLine, line, type, newText, oldText));
        }

        /// <summary>
        /// Add all the items of the given collection
        /// </summary>
        /// <param name="collection"></param>
        public void AddRange(DiffCollection collection)
        {
            foreach (ItemDiff diff in collection)
            {
                List.Add(diff);
            }
        }

        /// <summary>
        /// Equals method
        /// </summary>
        /// <param name="compare">other list to compare with</param>
        /// <returns>same or not</returns>
        public bool Equals(DiffCollection compare)
        {
            // Compares item by item in order, so the same items in another order are not equal.
            if (Count != compare.Count) return false;

            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(compare[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reverse the order of the items of the list.
        /// </summary>
        internal void InvertedOrder()
        {
            // Builds the reversed copy first, because overwriting in place would lose items not
            // yet read.
            DiffCollection newList = new DiffCollection();
            for (int i = List.Count - 1; i>=0;i--)
                newList.Add (this[i]);

            // Writes back through the indexer so the collection keeps its identity for callers
            // holding it.
            for (int i = 0; i < newList.Count; i++)
                this [i] = newList [i];
        }
    }
}
