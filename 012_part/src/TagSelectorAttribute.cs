using UnityEngine;

/// <summary>
/// Marks a string field to be drawn by TagSelectorPropertyDrawer as a dropdown of project tags.
/// </summary>
public class TagSelectorAttribute : PropertyAttribute
{
}
