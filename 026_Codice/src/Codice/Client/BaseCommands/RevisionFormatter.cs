/*
 * Formats revision objects into rows of strings, adding size, changeset, parent, item, type,
 * branch, hash and path columns to the inherited ones. Path columns are the costly part. Each
 * revision's item id is first looked up in an instance-level cache and then, when a workspace was
 * given, in a local workspace tree. Only the remaining ids are sent to the workspace tree handler,
 * in one batch. The batch results are cached per item id, so a second path column or a later
 * Resolve on the same instance reuses them.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Formatters;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RevisionFormatter : RepObjectFormatter
    {
        /// <summary>
        /// Builds an empty formatter with no repository, workspace, branch resolver or path
        /// resolver.
        /// </summary>
        protected RevisionFormatter()
            : base(null, new List<object>(), new string[0], null)
        {
        }

        public RevisionFormatter(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
            mBrNameResolver = new BranchNameResolver(repInfo);
            // A null workspace gives a null path resolver, which sends every uncached path to the
            // server batch.
            mPathResolver = GetPathResolverForWorkspace(wkInfo);
            mWkInfo = wkInfo;
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "size":
                        ResolveAllFieldInstances(i, SizeResolver);
                        break;
                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;
                    case "parent":
                        ResolveAllFieldInstances(i, ParentResolver);
                        break;
                    case "itemid":
                        ResolveAllFieldInstances(i, ItemResolver);
                        break;
                    case "type":
                        ResolveAllFieldInstances(i, TypeResolver);
                        break;
                    case "branch":
                        ResolveAllFieldInstances(i, BranchResolver);
                        break;
                    case "hash":
                        ResolveAllFieldInstances(i, HashResolver);
                        break;
                    case "item":
                    // Both "item" and "path" produce the item's path, not its id; "itemid" gives
                    // the id.
                    case "path":
                        ResolveAllFieldPathInstances(i);
                        break;
                }
            }

            return mSolvedFields;
        }

        public string BranchResolver(object obj)
        {
            return mBrNameResolver.GetBranchName(
                ((RevisionInfo)obj).BranchId);
        }

        /// <summary>
        /// This method is virtual, so a subclass can map a row index to a revision other than the
        /// stored object. The static path routine reaches revisions only through this delegate.
        /// </summary>
        protected virtual RevisionInfo GetRevisionInfoToResolve(int index)
        {
            return (RevisionInfo)mObjects[index];
        }

        protected void ResolveAllFieldPathInstances(int fieldIndex)
        {
            ResolveAllFieldPathInstances(
                mRepInfo,
                mWkInfo,
                fieldIndex,
                mObjects.Length,
                mSolvedFields,
                mPathCache,
                mPathResolver,
                GetRevisionInfoToResolve);
        }

        internal static void ResolveAllFieldPathInstances(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            int fieldIndex,
            int numObjects,
            string[][] solvedFields,
            Dictionary<long, string> pathCache,
            WorkspacePathResolver wkPathResolver,
            GetRevisionInfoToResolveDelegate getRevision)
        {
            List<long> ids = new List<long>();
            List<int> idsIndex = new List<int>();

            for (int i = 0; i < numObjects; i++)
            {
                RevisionInfo rev = getRevision(i);

                string path;

                // A cache miss falls through to the workspace tree. If there is neither a cached
                // path nor a workspace resolver, path stays null and the revision is queued for
                // the server.
                if (!pathCache.TryGetValue(rev.ItemId, out path))
                    if (wkPathResolver != null)
                        path = wkPathResolver.GetPath(rev);

                solvedFields[i][fieldIndex] = path;

                // idsIndex records the row of each queued id so that the batch result at the same
                // position can be written back. The same item id may be queued more than once.
                if (path == null)
                {
                    ids.Add(rev.ItemId);
                    idsIndex.Add(i);
                }
            }

            if (ids.Count == 0)
                return;

            long[] idsArray = ids.ToArray();

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            // The returned array is read in the same order and length as idsArray.
            string[] paths = wkTreeHandler.GetItemLastPath(
                repInfo, wkInfo, idsArray);

            for (int i = 0; i < paths.Length; i++)
            {
                // This check skips item ids queued twice, because Dictionary.Add throws on a
                // duplicate key. For queued ids 7, 9, 7, only 7 and 9 are cached, yet all three
                // rows still get paths.
                if (!pathCache.ContainsKey(idsArray[i]))
                    pathCache.Add(idsArray[i], paths[i]);
            }

            for (int i = 0; i < idsIndex.Count; i++)
            {
                int fieldValuesIndex = idsIndex[i];

                // A null or empty server path is shown as the localized no-path-found message
                // instead of a blank cell, while the cache keeps the raw value.
                if (paths[i] == null || paths[i] == string.Empty)
                {
                    solvedFields[fieldValuesIndex][fieldIndex] =
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMsgNopathfound);
                    continue;
                }

                solvedFields[fieldValuesIndex][fieldIndex] = paths[i];
            }
        }

        internal static WorkspacePathResolver GetPathResolverForWorkspace(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return null;

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            // The whole workspace tree is loaded once here, and WorkspacePathResolver maps
            // revisions against it relative to the client path.
            WorkspaceTreeNode wkTree = wkTreeHandler.GetWorkspaceTree(wkInfo, wkInfo.ClientPath, true);

            return new WorkspacePathResolver(wkTree, wkInfo.ClientPath);
        }

        protected string TypeResolver(object obj)
        {
            return StringItemType.GetItemType(((RevisionInfo)obj).Type);
        }

        internal static string SizeResolver(object obj)
        {
            return ((RevisionInfo)obj).Size.ToString();
        }

        internal static string HashResolver(object obj)
        {
            return ((RevisionInfo)obj).Hash;
        }

        internal static string ChangesetResolver(object obj)
        {
            return ChangesetResolver((RevisionInfo)obj);
        }

        internal static string ChangesetResolver(RevisionInfo rev)
        {
            // A checked-out revision is shown with changeset -1, whatever its Changeset value.
            return rev.CheckedOut ? "-1" : rev.Changeset.ToString();
        }

        internal static string ParentResolver(object obj)
        {
            return ((RevisionInfo)obj).ParentId.ToString();
        }

        internal static string ItemResolver(object obj)
        {
            return ((RevisionInfo)obj).ItemId.ToString();
        }

        BranchNameResolver mBrNameResolver;
        WorkspacePathResolver mPathResolver;
        WorkspaceInfo mWkInfo;
        Dictionary<long, string> mPathCache = new Dictionary<long, string>();
    }
}
