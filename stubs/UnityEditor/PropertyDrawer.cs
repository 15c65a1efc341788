// Stand-in for the editor's base class of custom field drawers.
using UnityEngine;

namespace UnityEditor
{
    public abstract class PropertyDrawer
    {
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.PropertyField(position, property, label);
        }
    }
}
