using UnityEditor;
using UnityEngine;

/// <summary>
/// Scene-wide inventory reached through the static Instance.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    // vars are referenced in inspector
    public static InventoryManager Instance;
    
    #region Utilities

    /// <summary>
    /// Callers get null when no spot is free and have to handle it.
    /// </summary>
    public InventorySpot GetFirstEmptySpot()
    {
        return null;
    }

    #endregion
}
