// Stand-in for one repository of the version-control server: its objects, numbered from one id sequence (items,
// revisions, changesets, branches, labels), the tree of each changeset and the data of each file revision. A new
// repository holds the main branch and changeset 0, whose tree is an empty root folder. A branch's Changeset is its
// head: the last changeset checked in on it, or the one it was created from while it has none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace CodiceServer
{
    class Repository
    {
        internal Repository(RepositoryInfo info)
        {
            Info = info;

            BranchInfo main = New(new BranchInfo("/main") { Changeset = 0 });
            Branches.Add(main);

            RevisionInfo root = New(new RevisionInfo
            {
                ItemId = NewId(), BranchId = main.Id, Type = EnumRevisionType.enDirectory, Changeset = 0
            });
            Revisions.Add(root.Id, root);

            Changesets.Add(0, New(new ChangesetInfo { ChangesetId = 0, BranchId = main.Id, RootRevId = root.Id }));
            Trees.Add(0, new TreeNode(string.Empty, root));
        }

        internal readonly RepositoryInfo Info;
        internal readonly List<BranchInfo> Branches = new List<BranchInfo>();
        // By changeset number.
        internal readonly SortedDictionary<long, ChangesetInfo> Changesets = new SortedDictionary<long, ChangesetInfo>();
        // The root of each changeset's tree, by changeset number; nodes are not shared between trees.
        internal readonly Dictionary<long, TreeNode> Trees = new Dictionary<long, TreeNode>();
        internal readonly Dictionary<long, RevisionInfo> Revisions = new Dictionary<long, RevisionInfo>();
        // The data of each file revision, and of uploads that wait for their check-in, by object id: its segments
        // as the client sent them (with their compression).
        internal readonly Dictionary<long, List<BaseObjectDataInfo>> Data = new Dictionary<long, List<BaseObjectDataInfo>>();
        internal readonly List<MarkerInfo> Labels = new List<MarkerInfo>();
        // The merges checked in, from the changeset merged to the one that the merge made.
        internal readonly List<MergeLink> MergeLinks = new List<MergeLink>();
        // The files that a checkout locks; none until a rule is set.
        internal LockRule LockRule;
        // The locks that checkouts of files the rule matches took, one an item.
        internal readonly List<LockInfo> Locks = new List<LockInfo>();
        internal readonly List<ReviewInfo> Reviews = new List<ReviewInfo>();
        internal readonly List<AttributeInfo> Attributes = new List<AttributeInfo>();
        // The value each attribute has on each object it was set on.
        internal readonly List<AttributeRealizationInfo> AttributeValues = new List<AttributeRealizationInfo>();

        internal long NewId()
        {
            return ++mLastId;
        }

        // Gives a new object its id, repository, owner (the caller), time and guid.
        internal T New<T>(T obj) where T : RepObjectInfo
        {
            obj.Id = NewId();
            obj.RepId = Info.Id;
            obj.Owner = Caller();
            obj.UtcTimeStamp = DateTime.UtcNow;
            obj.GUID = Guid.NewGuid();
            return obj;
        }

        internal BranchInfo GetBranch(long branchId)
        {
            BranchInfo result = Branches.Find(br => br.Id == branchId);
            if (result == null)
                throw new CmException("BR_NOT_FOUND", branchId);

            return result;
        }

        // The objects that carry attributes and comments, by their object id; null for none.
        internal RepObjectInfo FindObject(long id)
        {
            return new IEnumerable<RepObjectInfo>[]
            {
                Branches, Changesets.Values, Labels, Revisions.Values, Reviews
            }.SelectMany(objects => objects).FirstOrDefault(obj => obj.Id == id);
        }

        internal ChangesetInfo GetChangeset(long number)
        {
            ChangesetInfo result;
            if (!Changesets.TryGetValue(number, out result))
                throw new CmException("CHANGESET_DOESNTEXIST", number);

            return result;
        }

        // The node at a path of the changeset's tree ("/" is the root), or null.
        internal TreeNode FindNode(long changeset, string cmPath)
        {
            return TreeWalker.GetNodeForPath(cmPath ?? "/", Trees[GetChangeset(changeset).ChangesetId]);
        }

        // The node of an item in the changeset's tree, or null.
        internal TreeNode FindItem(long changeset, long itemId)
        {
            return Find(Trees[GetChangeset(changeset).ChangesetId], itemId);
        }

        static TreeNode Find(TreeNode node, long itemId)
        {
            if (node.RevInfo.ItemId == itemId)
                return node;

            foreach (TreeNode child in node.Children ?? new TreeNode[0])
            {
                TreeNode result = Find(child, itemId);
                if (result != null)
                    return result;
            }

            return null;
        }

        // A copy of the node with its children down to the given depth (-1: all of them).
        internal static TreeNode Copy(TreeNode node, int depth)
        {
            TreeNode result = new TreeNode(node.Name, node.RevInfo, node.ItemFSProtection);
            if (XlinkTreeNode.IsXlinkNode(node))
                result = new XlinkTreeNode(result, XlinkTreeNode.GetXlink(node).CloneXlink());
            if (depth == 0 || !node.HasChildren)
                return result;

            foreach (TreeNode child in node.Children)
                result.AddChildWithoutChecks(Copy(child, depth - 1));

            return result;
        }

        // The content of a file revision, uncompressed.
        internal byte[] ReadFile(RevisionInfo revision)
        {
            MemoryStream result = new MemoryStream();
            foreach (BaseObjectDataInfo segment in Data[revision.Id])
            {
                byte[] data = segment.Data;
                if (segment.CompressionType == EnumCompressionType.ZLib)
                {
                    byte[] output = new byte[revision.Size];
                    data = new byte[Compression.Uncompress(segment.CompressionType, data, data.Length, output)];
                    Array.Copy(output, data, data.Length);
                }

                result.Write(data, 0, data.Length);
            }

            return result.ToArray();
        }

        internal static SEID Caller()
        {
            return new SEID(CmCallContext.Current.GetCredentials().User.Data, false);
        }

        long mLastId;
    }
}
