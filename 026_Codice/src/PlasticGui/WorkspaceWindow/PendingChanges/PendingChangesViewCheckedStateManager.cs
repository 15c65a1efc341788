/*
 * Tracks which pending changes are checked in the view, keyed by path, old path for moves, and
 * change-type flags. GetCheckedValue resolves a state in order: an entry in mChanges, then the
 * optional changes-to-check path set, then a computed default that is cached. A default is forced
 * to unchecked when the change's local twin (its Changed, LocallyMoved or LocallyDeleted
 * counterpart) is already unchecked. Such changes are recorded in mOverridenChanges so the reset
 * methods can drop them and let the default be recomputed.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesViewCheckedStateManager
    {
        /// <summary>
        /// Key to checked state; holds both values set through Update and defaults cached by
        /// GetCheckedValue.
        /// </summary>
        Dictionary<string, bool> mChanges;
        /// <summary>
        /// Set of paths whose values are always null; while non-null it decides every key absent
        /// from mChanges, by path only, without caching the answer.
        /// </summary>
        Dictionary<string, object> mChangesToCheck;
        /// <summary>
        /// Changes whose default was turned to unchecked because their local equivalent was
        /// unchecked, keyed like mChanges.
        /// </summary>
        Dictionary<string, ChangeInfo> mOverridenChanges = 
            new Dictionary<string, ChangeInfo>();

        public PendingChangesViewCheckedStateManager()
        {
            mChanges = new Dictionary<string, bool>();
        }

        public bool GetCheckedValue(ChangeInfo change)
        {
            if (change == null)
                return false;

            string key = GetKey(change);

            bool bChecked;
            if (mChanges.TryGetValue(key, out bChecked))
                return bChecked;

            // An empty but non-null set, e.g. after ClearChangesToCheck removed every path, makes
            // every uncached change read as unchecked.
            if (mChangesToCheck != null)
                return mChangesToCheck.ContainsKey(change.Path);

            // Reached only when neither mChanges nor a changes-to-check set decides; caching the
            // value lets later override checks see it.
            bool checkedValue = GetDefaultCheckedValue(change, key);

            mChanges.Add(key, checkedValue);

            return checkedValue;
        }

        /// <summary>
        /// Stores the value even when the key was absent, so a first call for a change returns true
        /// whatever the value.
        /// </summary>
        public bool Update(ChangeInfo change, bool checkedValue)
        {
            // returns true if changes the state

            string key = GetKey(change);

            bool currentCheckedValue;
            if (mChanges.TryGetValue(key, out currentCheckedValue) && 
                currentCheckedValue == checkedValue)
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
            ChangesMergesSearcher searcher = new ChangesMergesSearcher(finder);

            // Keys are copied first because removing from a dictionary while enumerating it
            // throws.
            foreach(string key in new List<string>(mOverridenChanges.Keys))
            {
                ChangeInfo change = mOverridenChanges[key];

                // Only overridden changes that the searcher finds merge info for are reset;
                // removing both entries makes the next GetCheckedValue compute the default again.
                if (searcher.GetChangeMergesInfo(change).Length == 0)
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
            foreach(string checkedOutPath in checkedOutPaths)
            {
                foreach (string key in new List<string>(mChanges.Keys))
                {
                    // Plain string prefix test on the key, so keys of paths beneath checkedOutPath
                    // match too, e.g. /wk/src matches /wk/src/a.cs followed by its type suffix.
                    if (!key.StartsWith(checkedOutPath))
                        continue;

                    mChanges.Remove(key);
                    mOverridenChanges.Remove(key);
                }
            }
        }

        /// <summary>
        /// A null list clears the set, since BuildChangesToCheck returns null for it.
        /// </summary>
        public void SetChangesToCheck(List<string> changesToCheck)
        {
            mChangesToCheck = BuildChangesToCheck(changesToCheck);
        }

        public void ClearChangesToCheck(List<string> changes)
        {
            if (mChangesToCheck == null)
                return;

            foreach (string change in changes)
                mChangesToCheck.Remove(change);
        }

        /// <summary>
        /// Only a change whose type default is checked can be overridden. Example: a checked-out
        /// /wk/a.txt whose Changed-keyed twin is unchecked is recorded as overridden, the twin's
        /// entry is dropped so it is recomputed, and the checked-out change reads as unchecked.
        /// </summary>
        bool GetDefaultCheckedValue(ChangeInfo change, string key)
        {
            bool defaultCheckedValue = GetDefaultCheckedValueForType(
                change.ChangeTypes,
                PlasticGuiConfig.Get().Configuration.CommitAlwaysSelectPrivateFiles);

            if (!defaultCheckedValue)
                return defaultCheckedValue;

            string localEquivalentKey = GetLocalEquivalentKey(change);

            if (!HasUncheckedLocalEquivalent(localEquivalentKey))
                return defaultCheckedValue;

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
            bool bChecked;
            // A key with no entry does not count as unchecked, so only a stored false triggers the
            // override.
            return mChanges.TryGetValue(key, out bChecked) && !bChecked;
        }

        static string GetKey(ChangeInfo change)
        {
            if (change == null)
                return string.Empty;

            return GetKeyForType(change, change.ChangeTypes);
        }

        /// <summary>
        /// Flags are tested in this order, so a change carrying CheckedOut maps to its Changed twin
        /// even if Moved or Deleted is also set; other types yield null.
        /// </summary>
        static string GetLocalEquivalentKey(ChangeInfo change)
        {
            if (change.ChangeTypes.AreAllSet(ChangeTypes.CheckedOut))
                return GetKeyForType(change, ChangeTypes.Changed);

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Moved))
                return GetKeyForType(change, ChangeTypes.LocallyMoved);

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Deleted))
                return GetKeyForType(change, ChangeTypes.LocallyDeleted);

            return null;
        }

        /// <summary>
        /// Moved changes embed the old path so moves of different sources to one destination get
        /// distinct keys; e.g. /wk/b.cs moved from /wk/a.cs gives "/wk/b.cs:/wk/a.cs:" plus the
        /// integer value of the flags.
        /// </summary>
        static string GetKeyForType(ChangeInfo change, ChangeTypes changeTypes)
        {
            if (change.IsMoved())
                return change.Path + ":" + change.OldPath + ":" + ((int)changeTypes).ToString();

            return change.Path + ":" + ((int)changeTypes).ToString();
        }

        /// <summary>
        /// Categories are tested in order and the first match decides. Added-category items are
        /// checked when they carry Added or Copied, or, with alwaysSelectPrivates, whenever they
        /// lack the Ignored flag; modified items are always checked; moved and deleted items only
        /// with the plain Moved or Deleted flag; anything else is unchecked.
        /// </summary>
        public static bool GetDefaultCheckedValueForType(ChangeTypes changeTypes, bool alwaysSelectPrivates)
        {
            if (ChangeTypesClassifier.IsInAddedCategory(changeTypes))
            {
                if (!alwaysSelectPrivates)
                {
                    // by default exclude ignored privates and only select the rest
                    return changeTypes.ContainsAny(ChangeTypes.Added | ChangeTypes.Copied);
                }

                // if settings ask explicitly to select the private (non-ignored)
                // we will also check the ignored ones for backwards compatibility
                return !changeTypes.AreAllSet(ChangeTypes.Ignored);
            }

            if (ChangeTypesClassifier.IsInModifiedCategory(changeTypes))
                return true;

            if (ChangeTypesClassifier.IsInMovedCategory(changeTypes))
                return changeTypes.AreAllSet(ChangeTypes.Moved);

            if (ChangeTypesClassifier.IsInDeletedCategory(changeTypes))
                return changeTypes.AreAllSet(ChangeTypes.Deleted);

            return false;
        }

        Dictionary<string, object> BuildChangesToCheck(List<string> changesToCheck)
        {
            if (changesToCheck == null)
                return null;

            Dictionary<string, object> result = new Dictionary<string, object>();

            // Dictionary.Add throws on a repeated path, so the list must hold each path once.
            foreach (string changeToCheck in changesToCheck)
                result.Add(changeToCheck, null);

            return result;
        }
    }
}
