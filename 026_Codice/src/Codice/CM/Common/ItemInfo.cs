/*
 * Serializable repository item with a name and item type; the full constructor also sets the
 * inherited RepId, Id and Comment.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class ItemInfo : RepObjectInfo
    {
        public string Name;
        public EnumItemType Type;

        public ItemInfo()
        {
        }

        public ItemInfo(RepId repId, long Id, string name, EnumItemType type, String comment)
        {
            this.RepId = repId;
            this.Id = Id;
            Name = name;
            Type = type;
            Comment = comment;
        }
    }
}
