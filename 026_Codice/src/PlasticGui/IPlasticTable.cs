/*
 * Generic table contract: Fill takes the entries to show, those to select and the current filter
 * text.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTable<T>
    {
        void Fill(
            IList<T> entries,
            List<T> entriesToSelect,
            string currentFilter);
    }
}
