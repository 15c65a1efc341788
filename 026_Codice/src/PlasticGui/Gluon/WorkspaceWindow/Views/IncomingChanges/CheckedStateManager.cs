/*
 * Keeps the checked state of each incoming change under a key made of its displayed path and
 * category number, so any change built with the same manager finds the state stored before.
 */
using System.Collections.Generic;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class CheckedStateManager
    {
        internal bool GetCheckedValue(IncomingChangeInfo change)
        {
            string key = GetKey(change);

            if (mChanges.TryGetValue(key, out bool isChecked))
                return isChecked;

            // A change not seen before starts checked, and that value is stored.
            bool newValue = true;
            mChanges.Add(key, newValue);
            return newValue;
        }

        internal bool Update(IncomingChangeInfo change, bool checkedValue)
        {
            string key = GetKey(change);

            // Returns false only when the stored value already matches; a missing key counts as a
            // change.
            if (mChanges.TryGetValue(key, out bool isChecked)
                && isChecked == checkedValue)
                return false;

            mChanges[key] = checkedValue;
            return true;
        }

        static string GetKey(IncomingChangeInfo change)
        {
            return change.GetPathString() + ":" + (int)change.CategoryType;
        }

        Dictionary<string, bool> mChanges = new Dictionary<string, bool>();
    }
}
