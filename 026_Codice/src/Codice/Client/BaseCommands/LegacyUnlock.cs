/*
 * Releases locks that are identified by GUID strings on one repository server. The internal entry
 * point parses the strings and removes duplicates. The private overload then returns at once on
 * empty input, checks lock ownership unless the caller's SEID is an administrator, and sends every
 * GUID in a single unlock request. Ownership is checked against the server's full lock list, and a
 * lock held by anyone else aborts the whole request before any lock is released.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    internal static class LegacyUnlock
    {
        internal static void Unlock(
            List<string> guids, SEID seid, string repServer)
        {
            List<Guid> uniqueGuids = new List<Guid>();

            foreach (string guid in guids)
            {
                // A string that is not a valid GUID makes the Guid constructor throw, so a single
                // bad entry stops the whole unlock.
                Guid lockGuid = new Guid(guid);
                // Contains is a linear scan, and the first occurrence keeps its place; for example
                // ["a","a","b"] becomes two GUIDs, a then b.
                if (uniqueGuids.Contains(lockGuid))
                    continue;

                uniqueGuids.Add(lockGuid);
            }

            Unlock(uniqueGuids, seid, repServer);
        }

        static void Unlock(
            List<Guid> guids, SEID seid, string repServer)
        {
            // Empty input returns before any server handler is requested.
            if (guids.Count == 0)
                return;

            ILockHandler lockHandler = CmConnection.Get().GetLockHandler(repServer);

            // Administrators skip the ownership check and may release locks held by anyone.
            if (!IsAdministrator(seid, repServer))
            {
                // Every lock on the server is fetched, not only the requested ones, and is then
                // matched by GUID.
                IList<LockInfo> locks = lockHandler.ListAllLocks(ListLockOptions.All);
                CheckLocksOwnership(guids, seid.Data, locks);
            }

            LockItem[] lockItems = BuildLockItems(guids);

            lockHandler.UnLock(lockItems);
        }

        static LockItem[] BuildLockItems(List<Guid> guids)
        {
            LockItem[] lockItems = new LockItem[guids.Count];

            for (int i = 0; i < lockItems.Length; i++)
            {
                // The GUID alone identifies each item; the second argument is always an empty
                // string.
                lockItems[i] = new LockItem(guids[i], string.Empty);
            }

            return lockItems;
        }

        static bool IsAdministrator(SEID seid, string repServerSpec)
        {
            return CmConnection.Get().GetSecurityHandler(repServerSpec).IsAdministrator(seid);
        }

        /// <summary>
        ///   Ensure the SEID is the owner of all locks.
        /// </summary>
        static void CheckLocksOwnership(
            List<Guid> guids, string seidData, IList<LockInfo> locks) 
        {
            // If the server lists a GUID more than once, the last entry overwrites the earlier
            // ones and decides ownership.
            Dictionary<Guid, string> serverLocksMap = new Dictionary<Guid, string>();
            foreach (LockInfo lockInfo in locks)
                serverLocksMap[lockInfo.ItemGuid] = lockInfo.SEIDData;

            List<Guid> guidsOwnedByOthers = new List<Guid>();

            foreach (Guid guid in guids)
            {
                string serverSeidData;
                // A requested GUID with no lock on the server is not a conflict and is still
                // passed on to the unlock call.
                if (!serverLocksMap.TryGetValue(guid, out serverSeidData))
                    continue;

                // Ownership is an exact string match of the caller's SEID data against the lock's
                // SEID data.
                if (seidData.Equals(serverSeidData))
                    continue;

                guidsOwnedByOthers.Add(guid);
            }

            if (guidsOwnedByOthers.Count == 0)
                return;

            // Each conflicting GUID goes on its own tab-indented line; two GUIDs g1 and g2 produce
            // newline, tab, g1, newline, tab, g2 in the localized message.
            string eol = Environment.NewLine + "\t";
            string conflictingGuids = eol + string.Join(
                eol, guidsOwnedByOthers.ConvertAll(delegate(Guid x) { return x.ToString(); }).ToArray());

            throw new Exception(string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CannotUnlockItems),
                conflictingGuids));
        }
    }
}
