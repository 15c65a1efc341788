/*
 * Tracks which pending changes are checked for commit, keyed by path, by old path for moves, and
 * by change types. GetCheckedValue answers from stored state first, then from an explicit list of
 * paths when one is set. Otherwise it computes a default from the change type and configuration
 * and stores it. A checked default becomes unchecked when the change's local equivalent is stored
 * as unchecked; these overrides are remembered so the reset methods can drop them and let the
 * defaults be computed again. Update stores user choices, and Clean and the Reset methods discard
 * stored state.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class CheckedStateManager
    {
        public CheckedStateManager()
        {
            mChanges = new Dictionary<string, bool>();
        }

        public bool GetCheckedValue(ChangeInfo change)
        {
            if (change == null)
                return false;

            string key = GetKey(change);

            bool isChecked;
            if (mChanges.TryGetValue(key, out isChecked))
                return isChecked;

            // With an explicit list, the answer is path membership and is not stored, so clearing
            // paths from the list later falls back to computed defaults.
            if (mChangesToCheck != null)
                return mChangesToCheck.ContainsKey(change.Path);

            bool defaultValue = GetDefaultCheckedValue(change, key);
            mChanges.Add(key, defaultValue);
            return defaultValue;
        }

        public bool Update(
            ChangeInfo change,
            bool checkedValue)
        {
            string key = GetKey(change);

            bool isChecked;
            // Returns false only when the key already holds the same value; a new key or a changed
            // value is stored and returns true.
            if (mChanges.TryGetValue(key, out isChecked) && isChecked == checkedValue)
                return false;

            mChanges[key] = checkedValue;
            return true;
        }

        public void Clean(List<ChangeInfo> changes)
        {
            foreach (ChangeInfo change in changes)
            {
                string key = GetKey(change);
                mChanges.Remove(key);
                mOverridenChanges.Remove(key);
            }
        }

        public void ResetStateForMergedChanges(IChangedItemsMergesFinder finder)
        {
            ChangesMergesSearcher changesMergesSearcher = new ChangesMergesSearcher(finder);

            // The keys are copied first because entries are removed during the loop.
            foreach (string key in new List<string>(mOverridenChanges.Keys))
            {
                ChangeInfo change = mOverridenChanges[key];

                string[] merges =
                    changesMergesSearcher.GetChangeMergesInfo(change);

                // Only overridden changes that have merge info are reset; their next
                // GetCheckedValue computes the default again.
                if (merges.Length == 0)
                    continue;

                mChanges.Remove(key);
                mOverridenChanges.Remove(key);
            }
        }

        public void ResetStateForCheckedOutChanges(List<ChangeInfo> checkedOutChanges)
        {
            foreach (ChangeInfo change in checkedOutChanges)
            {
                string key = GetKey(change);
                mChanges.Remove(key);
                mOverridenChanges.Remove(key);
            }
        }

        public void ResetStateForCheckedOutChanges(List<string> checkedOutPaths)
        {
            foreach (string checkedOutPath in checkedOutPaths)
            {
                foreach (string key in new List<string>(mChanges.Keys))
                {
                    // Keys are matched by prefix, so any key beginning with the checked-out path
                    // is dropped. An overridden entry is removed only if its key is also in
                    // mChanges.
                    if (!key.StartsWith(checkedOutPath))
                        continue;

                    mChanges.Remove(key);
                    mOverridenChanges.Remove(key);
                }
            }
        }

        public void SetChangesToCheck(List<string> changesToCheck)
        {
            mChangesToCheck = BuildChangesToCheck(changesToCheck);
        }

        public void ClearChangesToCheck(List<string> changes)
        {
            // Without an explicit list there is nothing to remove.
            if (mChangesToCheck == null)
                return;

            foreach (string changePath in changes)
            {
                mChangesToCheck.Remove(changePath);
            }
        }

        bool GetDefaultCheckedValue(ChangeInfo change, string key)
        {
            bool isDefaultValue = GetDefaultCheckedValueForType(
                change.ChangeTypes, PlasticGuiConfig.Get().Configuration.CommitAlwaysSelectPrivateFiles);

            // Unchecked defaults are returned unchanged; only a checked default can be overridden.
            if (!isDefaultValue)
                return isDefaultValue;

            string localEquivalentKey = GetLocalEquivalentKey(change);

            if (!HasUncheckedLocalEquivalent(localEquivalentKey))
                return isDefaultValue;

            // The change is recorded as overridden, and its local equivalent's stored state is
            // dropped, so that equivalent gets a fresh default next time it is asked for.
            mOverridenChanges.Add(key, change);

            mChanges.Remove(localEquivalentKey);

            return false;
        }

        bool HasUncheckedLocalEquivalent(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            return IsUnchecked(key);
        }

        bool IsUnchecked(string key)
        {
            bool checkedState;
            return mChanges.TryGetValue(key, out checkedState) && !checkedState;
        }

        static string GetKey(ChangeInfo change)
        {
            if (change == null)
                return string.Empty;

            return GetKeyForType(change, change.ChangeTypes);
        }

        /// <summary>
        /// Maps a change to the key of its local counterpart: checked-out to Changed, Moved to
        /// LocallyMoved, Deleted to LocallyDeleted, tested in that order. Other changes have no
        /// counterpart and return null.
        /// </summary>
        static string GetLocalEquivalentKey(ChangeInfo change)
        {
            if (ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.CheckedOut))
                return GetKeyForType(change, ChangeTypes.Changed);

            if (ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.Moved))
                return GetKeyForType(change, ChangeTypes.LocallyMoved);

            if (ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.Deleted))
                return GetKeyForType(change, ChangeTypes.LocallyDeleted);

            return null;
        }

        /// <summary>
        /// Moved changes include the old path in the key. For a change at /a.cs whose types cast to
        /// N the key is /a.cs:N; if it was moved from /b.cs the key is /a.cs:/b.cs:N.
        /// </summary>
        static string GetKeyForType(ChangeInfo change, ChangeTypes changeTypes)
        {
            if (ChangeInfoType.IsMoved(change))
                return change.Path + ":" + change.OldPath + ":" + ((int)changeTypes).ToString();

            return change.Path + ":" + ((int)changeTypes).ToString();
        }

        /// <summary>
        /// Categories are tested in the order added, modified, moved, deleted, and the first match
        /// decides. An added change is checked when it lacks Ignored if alwaysSelectPrivates is
        /// set, and only when it has Added otherwise. Modified changes are always checked; moved
        /// and deleted ones need Moved or Deleted set. Anything else is unchecked.
        /// </summary>
        public static bool GetDefaultCheckedValueForType(ChangeTypes changeTypes, bool alwaysSelectPrivates)
        {
            if (ChangeTypesClassifier.IsInAddedCategory(changeTypes))
            {
                return alwaysSelectPrivates ?
                    !ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.Ignored) :
                    ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.Added);
            }

            if (ChangeTypesClassifier.IsInModifiedCategory(changeTypes))
            {
                return true;
            }

            if (ChangeTypesClassifier.IsInMovedCategory(changeTypes))
            {
                return ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.Moved);
            }

            if (ChangeTypesClassifier.IsInDeletedCategory(changeTypes))
            {
                return ChangeTypesOperator.AreAllSet(changeTypes, ChangeTypes.Deleted);
            }

            return false;
        }

        /// <summary>
        /// Turns the path list into a dictionary for lookup by path. A null list gives null,
        /// meaning no explicit list; a duplicate path makes Dictionary.Add throw ArgumentException.
        /// </summary>
        Dictionary<string, object> BuildChangesToCheck(List<string> changesToCheck)
        {
            if (changesToCheck == null)
                return null;

            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string o in changesToCheck)
            {
                result.Add(o, null);
            }

            return result;
        }

        /// <summary>
        /// Null unless SetChangesToCheck was called with a list.
        /// </summary>
        Dictionary<string, object> mChangesToCheck;
        Dictionary<string, bool> mChanges;
        /// <summary>
        /// Changes whose checked default GetDefaultCheckedValue turned to unchecked, keyed the same
        /// way as mChanges.
        /// </summary>
        Dictionary<string, ChangeInfo> mOverridenChanges = new Dictionary<string,ChangeInfo>();
    }
}
