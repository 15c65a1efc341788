/*
 * Holds a serializable tree of items to add, where each node has a name, item type, file-system
 * protection value, initial revision type and optional revision info, and collects its children
 * through Add.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    [Serializable]
    public class AddInfo
    {
        public string Name;
        public EnumItemType ItemType;
        public int ItemFSProtection;

        public List<AddInfo> Children = null;
        public EnumRevisionType InitialRevisionType;

        public RevisionInfo RevInfo = null;

        public AddInfo()
        {
        }

        public AddInfo(string name, EnumItemType type, int ItemFSProtection, EnumRevisionType revType)
        {
            Name = name;
            ItemType = type;
            // The parameter has the same name as the field, so the this. prefix is needed to
            // assign the field and not the parameter.
            this.ItemFSProtection = ItemFSProtection;
            InitialRevisionType = revType;
        }

        /// <summary>
        /// Creates the child list lazily, so a leaf keeps Children null rather than empty; code
        /// walking the tree must check for null.
        /// </summary>
        public void Add(AddInfo child)
        {
            if (Children == null)
                Children = new List<AddInfo>();
            Children.Add(child);
        }
    }
}
