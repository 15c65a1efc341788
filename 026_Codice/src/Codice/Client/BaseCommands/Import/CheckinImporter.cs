/*
 * Writes imported commits into the repository as changesets, each under its own transaction id set
 * on the current call context. A check-in sets the author on the call context, registers the
 * transaction, asks the item handler to check in either a changed tree or a root revision, then
 * commits through the repository handler. On failure it rolls back, logs and throws a localized
 * exception. In every case it clears the transaction and the author. Static helpers prepare
 * changed trees, cut comments to length, and merge a resulting tree into a local tree before
 * saving it.
 */
using System;

using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Import
{
    public sealed class CheckinImporter
    {
        /// <summary>
        /// GetComment cuts comments longer than this many characters.
        /// </summary>
        const int MAX_COMMENT_LENGTH = 1000;

        internal CheckinImporter(
            RepositoryInfo repInfo,
            IItemHandler itemHandler,
            IRepositoryHandler repositoryHandler)
        {
            mRepInfo = repInfo;
            mItemHandler = itemHandler;
            mRepositoryHandler = repositoryHandler;
        }

        /// <summary>
        /// Sets the repository date one minute before the given UTC ticks, but only when the
        /// repository has no date yet. Any failure is logged as a warning and swallowed, so the
        /// import carries on.
        /// </summary>
        internal void ResetRepositoryDate(long utcTicks)
        {
            try
            {
                DateTime dt = new DateTime(utcTicks);
                // One minute is 600,000,000 ticks, so the stored value is always that much earlier
                // than the ticks passed in.
                dt = dt.AddMinutes(-1);

                // only set the repository DT if it's empty
                mItemHandler.ResetRepositoryDateIfEmpty(
                    mRepInfo.Id,
                    (ulong)dt.Ticks);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("The repository date could not be changed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// This overload passes an empty committer, so GetAuthor resolves the identity from the
        /// author, or from the current user when the author is empty too.
        /// </summary>
        internal CheckInResult PerformCheckin(
            CheckinSource ciSource,
            TreeChangedNode changedTree,
            string commitId,
            long brId,
            string owner)
        {
            return PerformCheckin(
                ciSource, changedTree, commitId, brId, owner, string.Empty);
        }

        internal CheckInResult PerformCheckin(
            CheckinSource ciSource,
            TreeChangedNode changedTree,
            string commitId,
            long brId,
            string author,
            string committer)
        {
            // A new changeset id of 0 means there is nothing to check in. No transaction or author
            // is set, and the parent changeset's tree comes back with CreatedChangesetId 0.
            if (ciSource.newCsetId == 0)
            {
                // If there are no changes, don't change the branch head and return the current tree
                return new CheckInResult()
                {
                    CreatedChangesetId = 0,
                    Tree = mItemHandler.GetChangesetTree(mRepInfo.Id, ciSource.parentCset, "/", TreeOptions.None)
                };
            }

            // A fresh id per check-in lets commit and rollback address exactly this operation.
            Guid trId = Guid.NewGuid();

            Credentialization credentialization = new Credentialization();
            // The author stays on the call context for the whole check-in and is cleared in
            // finally, so it never carries over into the next call.
            credentialization.SetAuthor(author, committer);

            try
            {
                CmCallContext.Current.SetCurrentTransaction(trId);

                CheckInResult ciResult = mItemHandler.CheckIn(
                    mRepInfo.Id,
                    brId,
                    new SerializedTreeChangedNode(
                        mRepInfo.Id,
                        changedTree,
                        true),
                    ciSource);

                // The commit happens only after CheckIn returns, so a throw from either call leads
                // to rollback.
                mRepositoryHandler.RepCommitTransaction(trId);

                return ciResult;
            }
            catch (Exception e)
            {
                // Rollback errors are logged and swallowed inside the helper, so the thrown
                // exception describes the check-in failure and not the rollback.
                SafeRollbackTransaction(trId, commitId, brId, mRepositoryHandler);

                throw BuildCheckinException(commitId, e);
            }
            finally
            {
                // This runs on success and failure alike, so the call context never keeps a stale
                // transaction or author.
                CmCallContext.Current.CleanCurrentTransaction();
                credentialization.CleanAuthor();
            }
        }

        internal CheckInResult PerformCheckin(
            CheckinSource ciSource,
            long rootRevId,
            string commitId,
            long brId,
            string owner)
        {
            return PerformCheckin(ciSource, rootRevId, commitId, brId, owner, string.Empty);
        }

        /// <summary>
        /// Follows the same flow as the tree overload but checks in from an existing root revision
        /// id, and has no shortcut for a zero changeset id.
        /// </summary>
        internal CheckInResult PerformCheckin(
            CheckinSource ciSource,
            long rootRevId,
            string commitId,
            long brId,
            string author,
            string committer)
        {
            Guid trId = Guid.NewGuid();

            Credentialization credentialization = new Credentialization();
            credentialization.SetAuthor(author, committer);

            try
            {
                CmCallContext.Current.SetCurrentTransaction(trId);

                CheckInResult ciResult = mItemHandler.CheckIn(mRepInfo.Id, brId, rootRevId, ciSource);
                mRepositoryHandler.RepCommitTransaction(trId);

                return ciResult;
            }
            catch (Exception e)
            {
                SafeRollbackTransaction(trId, commitId, brId, mRepositoryHandler);

                throw BuildCheckinException(commitId, e);
            }
            finally
            {
                CmCallContext.Current.CleanCurrentTransaction();
                credentialization.CleanAuthor();
            }
        }

        internal static string GetComment(string comment)
        {
            // A 1500-character comment keeps its first 1000 characters, and shorter comments come
            // back unchanged. A null comment throws on the Length access.
            return comment.Length > MAX_COMMENT_LENGTH ?
                comment.Substring(0, MAX_COMMENT_LENGTH) : comment;
        }

        /// <summary>
        /// Walks the changed tree recursively. Nodes with children become directories, and leaves
        /// take their revision type plus a protection parsed as octal.
        /// </summary>
        internal static void FillCheckinDataFields(TreeChangedNode node)
        {
            if (node == null)
                return;

            // Missing check-in data is created, so every visited node ends up with non-null
            // CheckinData.
            if (node.CheckinData == null)
                node.CheckinData = new CheckinItemData();

            if (!node.HasChildren)
            {
                if (node.RevInfo != null)
                    node.CheckinData.Type = node.RevInfo.Type;

                // -1 means no protection was given, so the leaf's CheckinData protection is left
                // as it was.
                if (node.ItemFSProtection == -1)
                    return;

                // The stored number's decimal digits are read as base 8: 100755 becomes 33261 and
                // 755 becomes 493. A digit 8 or 9 makes Convert throw FormatException.
                int fsProt = Convert.ToInt32(node.ItemFSProtection.ToString(), 8);
                node.CheckinData.ItemFSProtection = fsProt;
                return;
            }

            // Any node with children is typed as a directory, whatever its revision info says.
            node.CheckinData.Type = EnumRevisionType.enDirectory;

            foreach (TreeChangedNode children in node.Children)
            {
                FillCheckinDataFields(children);
            }
        }

        /// <summary>
        /// Merges the new tree into the local one, starting at the root path "/", then persists the
        /// local root through the loader.
        /// </summary>
        internal static void UpdateTree(ServerTree localTree, TreeNode root, TreeLoader treeLoader)
        {
            DoUpdateTree("/", localTree, root);
            treeLoader.SaveTree(localTree.Root);
        }

        static void SafeRollbackTransaction(Guid trId, string commitId, long brId, IRepositoryHandler repositoryHandler)
        {
            try
            {
                repositoryHandler.RepRollbackTransaction(trId);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error rolling back the checkin for commmit '{0}' at branch {1}. Error: {2}",
                    commitId, brId, ex.Message);
            }
        }

        /// <summary>
        /// Matches nodes by server path. Each matched local node takes the new name, revision info
        /// and protection. New children missing locally are attached as they are, and children that
        /// already exist are updated recursively under the combined path.
        /// </summary>
        static void DoUpdateTree(string cmpath, ServerTree localTree, TreeNode newNode)
        {
            if (localTree == null)
                return;

            TreeNode localNode = localTree.GetNodeToModify(cmpath);
            // A path with no local node is logged and its whole new subtree is skipped.
            if (localNode == null)
            {
                mLog.WarnFormat(string.Format(
                    "Could not locate item '{0}' in tree. (cs:{1}). Skipped.",
                    cmpath, newNode.RevInfo.Changeset));

                return;
            }

            localNode.Name = newNode.Name;
            localNode.RevInfo = newNode.RevInfo;
            localNode.ItemFSProtection = newNode.ItemFSProtection;

            if (newNode.Children == null)
                return;

            foreach (TreeNode newChild in newNode.Children)
            {
                // Children are matched by name only.
                TreeNode myLocalNode = localNode.GetChildByName(newChild.Name);

                if (myLocalNode == null)
                {
                    // A child absent locally is added with its whole subtree and is not recursed
                    // into.
                    localNode.AddChild(newChild);
                    continue;
                }

                DoUpdateTree(
                    WorkspacePath.CombineCmPath(cmpath, newChild.Name),
                    localTree,
                    newChild);
            }
        }

        static Exception BuildCheckinException(string commitId, Exception e)
        {
            // The message and stack trace go only to the log. The returned exception carries just
            // the commit id and the inner message.
            string message = Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace;

            mLog.FatalFormat("Error importing commit {0}.{1}", commitId, message);

            return new Exception(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ErrorImportingCommit),
                commitId, e.Message));
        }

        static readonly ILog mLog = LogManager.GetLogger("import");

        readonly RepositoryInfo mRepInfo;
        readonly IItemHandler mItemHandler;
        readonly IRepositoryHandler mRepositoryHandler;
    }

    /// <summary>
    /// Places the identity of the imported author on the current call context and clears it again.
    /// </summary>
    internal class Credentialization
    {
        internal Credentialization() { }

        internal void SetAuthor(string author, string committer)
        {
            SEID seid = GetAuthor(author, committer);
            // When no identity can be resolved, nothing is set on the call context.
            if (seid == null)
                return;

            CmCallContext.Current.SetAuthor(seid.Data);
        }

        internal void CleanAuthor()
        {
            CmCallContext.Current.CleanAuthor();
        }

        /// <summary>
        /// Prefers the author. It falls back to the committer when the author is empty after quote
        /// removal, and to the current user when the committer is empty too. Any exception is
        /// logged and yields null.
        /// </summary>
        SEID GetAuthor(string author, string committer)
        {
            string user = CleanInvalidCharacters(author);

            try
            {
                if (user == string.Empty)
                {
                    user = CleanInvalidCharacters(committer);

                    // This compares the committer as given, before quote removal, so only an empty
                    // committer selects the current user.
                    if (committer == string.Empty)
                    {
                        return UserInfo.Get().GetCurrentSEID();
                    }
                }

                // "CORP\\builder" becomes "builder"; only the part after the last backslash is
                // kept.
                user = RemoveWindowsDomainIfNeeded(user);

                SEID seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(user, false);

                // A name unknown on the default server still gets an identity built from the bare
                // name.
                if (seid == null)
                    seid = new SEID(user, false);

                return seid;
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Error getting user {0}. {1}", user, ex.Message);
                return null;
            }
        }

        string CleanInvalidCharacters(string user)
        {
            // Only single quotes are removed: "a'b" becomes "ab".
            return user.Replace("'", string.Empty);
        }

        string RemoveWindowsDomainIfNeeded(string user)
        {
            int slashPosition = user.LastIndexOf('\\');
            if (slashPosition == -1)
                return user;

            return user.Substring(slashPosition + 1);
        }

        static readonly ILog mLog = LogManager.GetLogger("import");
    }
}
