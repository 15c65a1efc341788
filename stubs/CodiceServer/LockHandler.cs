// Stand-in for the version-control server's lock handler, and for the lock calls of its item handler, over the store's
// repositories: a repository's lock rule (path rules, one a line, added one at a time), the locks that workspaces take
// on the files it matches when they check them out, and what a check-in or an undo of the checkout does to them. A lock
// is held by one workspace of one user: another is refused it while it is locked. Checked in on its destination branch
// (the main branch) a lock goes; checked in on another branch it is retained there, and only a workspace that has
// loaded the retained revision can take it again. The locks are listed by repository or all together; the other calls
// are not served.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class LockHandler : ILockHandler
    {
        internal LockHandler(Store store)
        {
            mStore = store;
        }

        public List<LockInfo> ListLocks(RepId repId, ListLockOptions options)
        {
            lock (mStore)
                return mStore.Get(repId).Locks.FindAll(item => Listed(item, options));
        }

        public List<LockInfo> ListAllLocks(ListLockOptions options)
        {
            lock (mStore)
                return mStore.Repositories.SelectMany(rep => rep.Locks).Where(item => Listed(item, options)).ToList();
        }

        // A dry run only asks whether the caller may add a rule.
        internal void AddLockRule(RepId repId, string newRule, bool dryRun)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                if (dryRun)
                    return;

                LockRule previous = repository.LockRule;
                repository.LockRule = previous == null ?
                    new LockRule(newRule, new List<string>()) :
                    new LockRule(previous.Rules + "\n" + newRule, previous.ExcludedBranches);
                mStore.OnRollback(() => repository.LockRule = previous);
            }
        }

        // All the items are locked for the workspace, or none when one of them is not free to it.
        internal void LockExtendedItems(RepId repId, ExtendedLockRepSource source)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                string owner = Repository.Caller().Data;
                StringBuilder held = new StringBuilder();
                foreach (ExtendedLockRepItem item in source.LockItems)
                {
                    LockInfo existing = repository.Locks.Find(other => other.ItemId == item.ItemId);
                    if (existing == null || (existing.WkName == source.WorkspaceName && existing.SEIDData == owner))
                        continue;

                    if (existing.Status == LockInfo.LockStatus.Locked)
                        held.AppendFormat("{0} (wk:{1} owner:{2})\n", item.CmPath, existing.WkName, existing.SEIDData);
                    else if (existing.HolderRevisionId != item.LoadedRevId)
                        throw new CmException("ITEM_SMART_LOCK_RETAINED_OUT_OF_DATE", item.CmPath);
                }

                if (held.Length > 0)
                    throw new CmException("ITEMS_ALREADY_LOCKED", held.ToString());

                foreach (ExtendedLockRepItem item in source.LockItems)
                {
                    mStore.Replace(repository.Locks, repository.Locks.Find(other => other.ItemId == item.ItemId), new LockInfo(
                        repository.Info.Id, item.ItemId, ItemGuid(repository, item.ItemId), repository.Branches[0].Id,
                        item.LoadedRevId, source.BranchId, item.LoadedRevId, LockInfo.LockStatus.Locked, item.CmPath,
                        owner, source.WorkspaceName, DateTime.UtcNow.Ticks));
                }
            }
        }

        // The caller's locks on the items: an undo drops them, a check-in drops them on the destination branch and
        // retains them at the checked-in revision on another.
        internal void EditLockedItems(RepId repId, long brId, LockRepItem[] items, EditLockType editLockType)
        {
            if (editLockType != EditLockType.Undo && editLockType != EditLockType.Checkin)
                throw new NotSupportedException();

            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                string owner = Repository.Caller().Data;
                foreach (LockRepItem item in items)
                {
                    LockInfo existing = repository.Locks.Find(other => other.ItemId == item.ItemId);
                    if (existing == null || existing.SEIDData != owner || existing.Status != LockInfo.LockStatus.Locked)
                        continue;

                    LockInfo retained = editLockType == EditLockType.Undo || brId == existing.DestinationBranchId ?
                        null :
                        new LockInfo(existing.RepId, existing.ItemId, existing.ItemGuid, existing.DestinationBranchId,
                            existing.DestinationRevisionId, brId, item.RevId, LockInfo.LockStatus.Retained,
                            existing.CmPath, existing.SEIDData, existing.WkName, existing.UtcTicks);
                    mStore.Replace(repository.Locks, existing, retained);
                }
            }
        }

        public void UnLock(LockItem[] locks) { throw new NotSupportedException(); }

        // An item is known by the guid of its first revision.
        internal static Guid ItemGuid(Repository repository, long itemId)
        {
            return repository.Revisions.Values.Where(rev => rev.ItemId == itemId).OrderBy(rev => rev.Id).First().GUID;
        }

        static bool Listed(LockInfo item, ListLockOptions options)
        {
            return options != ListLockOptions.OnlyLocked || item.Status == LockInfo.LockStatus.Locked;
        }

        readonly Store mStore;
    }
}
