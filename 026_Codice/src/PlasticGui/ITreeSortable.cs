/*
 * Contract for sorting a tree by a key string, ascending when bAscending is true.
 */
namespace PlasticGui
{
    public interface ITreeSortable
    {
        void Sort(string key, bool bAscending);
    }
}
