/*
 * Fetches the changeset tree for a revision named by a RevSpec and returns the tree node unwrapped
 * from its serialized form, or null. It first asks the item handler by spec. When the server
 * reports that method as not supported, it resolves the spec to a revision and requests the tree
 * by revision id instead.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

using CmTreeNode = Codice.CM.Common.Tree.TreeNode;

namespace Codice.Client.Common
{
    public class RevisionTreeRetriever
    {
        public static CmTreeNode GetRevisionTree(
            RepId repId, RevSpec revSpec,
            IItemHandler itemHandler,
            TreeOptions options)
        {
            SerializedTreeNode result = GetSerializedRevisionTree(
                repId, revSpec, itemHandler, options);

            if (result == null)
                return null;

            return result.Data;
        }

        static SerializedTreeNode GetSerializedRevisionTree(
            RepId repId, RevSpec revSpec,
            IItemHandler itemHandler,
            TreeOptions options)
        {
            try
            {
                return itemHandler.GetChangesetTreeForRevisionByRevSpec(repId, revSpec, options);
            }
            catch (Exception ex)
            {
                // Only the not-supported error triggers the fallback; any other exception is
                // rethrown with its original stack.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    RevisionInfo revision = itemHandler.ResolveRevSpec(repId, revSpec);

                    // A spec that resolves to no revision yields a null tree rather than an error.
                    if (revision == null)
                        return null;

                    return itemHandler.GetChangesetTreeForRevision(
                        repId, revision.Id, options);
                }

                throw;
            }
        }
    }
}
