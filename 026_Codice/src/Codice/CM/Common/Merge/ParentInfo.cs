/*
 * Holds an item name with its parent item id, which starts at -1.
 */
namespace Codice.CM.Common.Merge
{
    public class ParentInfo
    {
        public long ParentItemId = -1;
        public string ItemName;
    }
}
