/*
 * One node of a tree of checkin differences: the added, deleted, changed and moved entries for a
 * mount, plus child trees. All lists start empty.
 */
using System.Collections.Generic;
using Codice.Client.Commands;
using Codice.CM.Common.Merge;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinDifferencesTree
    {
        public MountPointWithPath Mount;
        
        public List<DiffChanged> Added = new List<DiffChanged>();
        public List<DiffChanged> Deleted = new List<DiffChanged>();
        public List<DiffChanged> Changed = new List<DiffChanged>();
        public List<DiffMoved> Moved = new List<DiffMoved>();

        public List<CheckinDifferencesTree> Children =
            new List<CheckinDifferencesTree>();

        public CheckinDifferencesTree(MountPointWithPath mount)
        {
            Mount = mount;
        }

        /// <summary>
        /// Only looks one level down. A node with empty lists is not empty if it holds a child,
        /// because HasChildren counts children regardless of their content.
        /// </summary>
        internal bool IsEmpty
        {
            get { return !HasDifferences && !HasChildren; }
        }

        internal bool HasChildren
        {
            get { return Children.Count > 0; }
        }

        internal bool HasDifferences
        {
            get
            {
                return Changed.Count > 0 ||
                    Added.Count > 0 ||
                    Deleted.Count > 0 ||
                    Moved.Count > 0;
            }
        }
    }
}
