// Stand-in for the editor's automatically laid-out controls: each control is recorded in GUI.Log.
using UnityEngine;

namespace UnityEditor
{
    public static class EditorGUILayout
    {
        public static int Popup(int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Log.Add(displayedOptions[selectedIndex]);
            return selectedIndex;
        }

        public static void Space()
        {
        }
    }
}
