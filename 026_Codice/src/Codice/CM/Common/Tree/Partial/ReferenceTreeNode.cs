/*
 * A tree node that stands for a revision by its id and type rather than carrying content, passing
 * null as the base node's second argument. IsDirectory follows the stored revision type. The
 * static helpers test a TreeNode for being a reference or read its revision data.
 */
using System;

using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Tree.Partial
{
    [Serializable]
    public class ReferenceTreeNode : TreeNode
    {
        public ReferenceTreeNode(
            string name, long revId, int itemFsProt, EnumRevisionType type)
            : base (name, null, itemFsProt)
        {
            mRevId = revId;
            mType = type;
        }

        /// <summary>
        /// Omits file-system protection by passing Constants.NullInt.
        /// </summary>
        public ReferenceTreeNode(string name, long revId, EnumRevisionType type)
            : this (name, revId, Constants.NullInt, type)
        {
        }

        public long RevId
        {
            get { return mRevId; }
        }

        public EnumRevisionType RevType
        {
            get { return mType; }
        }

        public static bool IsReference(TreeNode node)
        {
            return (node as ReferenceTreeNode) != null;
        }

        /// <summary>
        /// Uses an as-cast, so a node that isn't a ReferenceTreeNode throws; check IsReference
        /// first.
        /// </summary>
        public static long GetRevisionId(TreeNode node)
        {
            return (node as ReferenceTreeNode).RevId;
        }

        public static EnumRevisionType GetRevisionType(TreeNode node)
        {
            return (node as ReferenceTreeNode).RevType;
        }

        public override bool IsDirectory()
        {
            return mType == EnumRevisionType.enDirectory;
        }

        private long mRevId;
        private EnumRevisionType mType;
    }
}
