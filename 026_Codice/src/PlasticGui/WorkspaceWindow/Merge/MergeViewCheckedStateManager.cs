/*
 * Remembers the checkbox state of merge-view rows, keyed by path plus category, so the same row
 * keeps its state across calls. A row not seen before reads as checked, and that default is stored
 * on first read.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeViewCheckedStateManager
    {
        public bool GetCheckedValue(MergeChangeInfo change)
        {
            string key = GetKey(change);

            bool result;
            if (mChanges.TryGetValue(key, out result))
                return result;

            bool defaultValue = true;
            mChanges.Add(key, defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Returns true only when the stored value changes. A key not seen before is stored and
        /// returns true, even when the new value equals the checked default.
        /// </summary>
        public bool Update(MergeChangeInfo change, bool checkedValue)
        {
            string key = GetKey(change);

            bool result;
            if (mChanges.TryGetValue(key, out result))
            {
                if (result == checkedValue)
                    return false;
            }

            mChanges[key] = checkedValue;
            return true;
        }

        /// <summary>
        /// The key has the form "path:N", where N is the category's integer value. The same path
        /// under two categories is tracked separately.
        /// </summary>
        static string GetKey(MergeChangeInfo change)
        {
            return change.GetPathString() + ":" +
                ((int)change.CategoryType).ToString();
        }

        Dictionary<string, bool> mChanges = new Dictionary<string, bool>();
    }
}
