using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// One child of a directory that changed between two revisions of the directory, and how.
    /// </summary>
    public class ChildrenItemChange
    {
        public ChildrenItemChange(ChildItem item, ChildrenItemChangeType type)
        {
            Item = item;
            Type = type;
        }

        public readonly ChildItem Item;
        public readonly ChildrenItemChangeType Type;

        public string Name
        {
            get { return Item.Name; }
        }
    }
}
