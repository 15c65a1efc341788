/*
 * Object model for a workspace selector, shaped for XML serialization. Each repository entry has
 * mount and root strings and a list of items. Each item names a path and carries branch, label,
 * checkout and shelve selectors, with recursive true by default.
 */
namespace Codice.CM.Common.Selectors
{
    public class BaseSelector
    {
        /// <summary>
        /// Only name is marked XmlAttribute; the other public fields use XmlSerializer's default of
        /// child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string name;
    }

    public class WorkspaceSelector
    {
        public RepositorySelector[] Selectors;
    }

    public class RepositorySelector : BaseSelector
    {
        public ItemSelector[] items;
        public string mount;
        public string root;
    }

    public class ItemSelector : BaseSelector
    {
        public bool recursive = true;
        public string path;
        public BranchSelector branch;
        public LabelSelector label;
        public CheckoutBranch checkout;
        public ShelveSelector shelve;
    }

    public class BranchSelector : BaseSelector
    {
        public bool smart;
        public string revno;
        public string changeset;
        public string cutInheritance = null;
    }

    public class LabelSelector : BaseSelector
    {
    }

    public class CheckoutBranch : BaseSelector
    {
    }

    public class ShelveSelector : BaseSelector
    {
    }
}
