// Stand-in for the editor's automatically laid-out controls: each control is recorded in GUI.Log. The user's pick in
// a popup is set by the host (EditorGUILayout.SetPopupChoice(entry)) and answered by the next popup drawn that lists
// that entry.
using System;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorGUILayout
    {
        static string popupChoice;

        public static void SetPopupChoice(string entry)
        {
            popupChoice = entry;
        }

        public static int Popup(int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Log.Add(displayedOptions[selectedIndex]);
            var picked = Array.IndexOf(displayedOptions, popupChoice);
            if (picked < 0)
                return selectedIndex;
            popupChoice = null;
            return picked;
        }

        public static void Space()
        {
        }
    }
}
