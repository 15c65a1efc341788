// Stand-in for the editor's window base class: Show makes the window the focused one.
using UnityEngine;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        public static EditorWindow focusedWindow { get; private set; }

        public void Show()
        {
            focusedWindow = this;
        }
    }
}
