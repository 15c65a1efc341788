/*
 * Draws fields marked with TagSelectorAttribute. String fields get a tag dropdown, and any other
 * type falls back to the default field.
 */
using UnityEditor;
using UnityEngine;

[CustomPropertyDrawer(typeof(TagSelectorAttribute))]
public class TagSelectorPropertyDrawer : PropertyDrawer
{
  public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
  {
    if (property.propertyType == SerializedPropertyType.String)
    {
      // Bracketing the field lets its label show prefab override state.
      EditorGUI.BeginProperty(position, label, property);
      property.stringValue = EditorGUI.TagField(position, label, property.stringValue);
      EditorGUI.EndProperty();
    }
    else
    {
      EditorGUI.PropertyField(position, property, label);
    }
  }
}
