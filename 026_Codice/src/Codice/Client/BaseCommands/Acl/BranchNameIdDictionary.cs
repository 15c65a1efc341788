/*
 * Keeps two maps in step so a branch can be looked up either by name or by id. Re-adding a name
 * with a new id replaces only that name's entry, so the old id still maps to the name. Name
 * lookups use the default comparer and are case-sensitive.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Acl
{
    /// <summary>
    /// Branch names resolved to ids, both ways; -1 and null stand for an unknown name or id.
    /// </summary>
    public class BranchNameIdDictionary
    {
        public void AddEntry(long branchId, string branchName)
        {
            // Both maps are written with the indexer, so a repeated key overwrites instead of
            // throwing.
            mIdsByName[branchName] = branchId;
            mNamesById[branchId] = branchName;
        }

        public bool ContainsBranchName(string branchName)
        {
            return mIdsByName.ContainsKey(branchName);
        }

        public long GetBranchId(string branchName)
        {
            long result;
            return mIdsByName.TryGetValue(branchName, out result) ? result : -1;
        }

        public string GetBranchName(long branchId)
        {
            string result;
            return mNamesById.TryGetValue(branchId, out result) ? result : null;
        }

        readonly Dictionary<string, long> mIdsByName = new Dictionary<string, long>();
        readonly Dictionary<long, string> mNamesById = new Dictionary<long, string>();
    }
}
