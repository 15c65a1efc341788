/*
 * Queues paths to add and adds them to version control in a single batch. AddPendingAdded skips a
 * path that PathHelper.Contains finds already in the queue. AddNeededParents walks up from a path
 * and queues every ancestor that has no workspace tree. ApplyPendingAdded makes one AddCmdImpl.Add
 * call with the whole queue, then records the paths in the result and empties the queue.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

using WorkspaceTreeNode = Codice.Client.Commands.WkTree.WorkspaceTreeNode;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    internal class LocalAddedChangesApplier<T>
    {
        internal LocalAddedChangesApplier(bool bAreTmpChangesToUndo)
        {
            mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mAddCmdImpl = new AddCmdImpl(null);

            mAddOptions = new AddOptions();
            mAddOptions.AddPrivateParents = true;
            mAddOptions.CheckoutParent = true;
            mAddOptions.NeedCheckPlatformPath = false;
            // Turns recursion off, so each queued path is added without its contents.
            mAddOptions.Recurse = false;
            mAddOptions.SkipUnderModifiableXlinkCheck = bAreTmpChangesToUndo;
        }

        internal void AddPendingAdded(string path)
        {
            // A private folder is both a change of its own and the parent its private items need.
            if (!PathHelper.Contains(mPendingAdded, path))
                mPendingAdded.Add(path);
        }

        internal void ApplyPendingAdded(LocalChangesApplierResult<T> result)
        {
            if (mPendingAdded.Count == 0)
                return;

            IList outMetadata;
            WkAddResult addResult = mAddCmdImpl.Add(
                mPendingAdded.ToArray(), mAddOptions, out outMetadata);

            // On a trigger failure the exception is thrown before the paths are recorded or the
            // queue is cleared.
            if (addResult.HasTriggerFailed)
                throw addResult.AfterTriggerException;

            result.AddPaths(mPendingAdded);
            mPendingAdded.Clear();
        }

        internal void Clear()
        {
            mPendingAdded.Clear();
        }

        internal void AddNeededParents(WorkspaceInfo wkInfo, string path)
        {
            string parentPath = Path.GetDirectoryName(path);
            // Stops at the first ancestor that already has a tree. For example, for /wk/a/b/c.txt,
            // where /wk/a has a tree and /wk/a/b has none, only /wk/a/b is queued.
            while (mWkTreeHandler.GetWorkspaceTree(wkInfo, parentPath, false) == null)
            {
                AddPendingAdded(parentPath);
                parentPath = Path.GetDirectoryName(parentPath);
            }
        }

        List<string> mPendingAdded = new List<string>();

        IWorkspaceTreeHandler mWkTreeHandler;
        AddCmdImpl mAddCmdImpl;
        AddOptions mAddOptions;
    }
}
