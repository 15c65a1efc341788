// Stand-in for the editor's immediate-mode controls placed by rectangle: each control is recorded in GUI.Log;
// a button reports a click when the current event is a mouse press inside its rectangle.
using UnityEngine;

namespace UnityEditor
{
    public static class EditorGUI
    {
        public static bool DropdownButton(Rect position, GUIContent content, FocusType focusType, GUIStyle style)
        {
            GUI.Log.Add(content.text);
            var evt = Event.current;
            return evt != null && evt.type == EventType.MouseDown && position.Contains(evt.mousePosition);
        }

        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property)
        {
            return label;
        }

        public static void EndProperty()
        {
        }

        public static string TagField(Rect position, GUIContent label, string tag)
        {
            GUI.Log.Add("TagField " + label.text + ": " + tag);
            return tag;
        }

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label)
        {
            GUI.Log.Add("PropertyField " + label.text + ": " + property.value);
            return false;
        }
    }
}
