/*
 * A named tree node with a list of children, empty at creation, and an untyped Tag that carries
 * the item stored at that path, if any.
 */
namespace Codice.Client.Common.TreeGrouper
{
    using System.Collections.Generic;

    public class Node
    {
        public Node(string name)
        {
            mName = name;
            mChildren = new List<Node>();
        }

        public string Name
        {
            get { return mName; }
        }

        public List<Node> Children
        {
            get { return mChildren; }
        }

        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }

        string mName;
        List<Node> mChildren;
        object mTag;
    }
}
