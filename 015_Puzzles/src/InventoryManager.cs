/*
 * Singleton that holds the inventory spots set in the inspector and finds the first free one in
 * array order.
 */
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    // vars are referenced in inspector
    public static InventoryManager Instance;

    [SerializeField] private InventorySpot[] spots;

    private void Awake()
    {
        Instance = this;
    }
    
    #region Utilities

    public InventorySpot GetFirstEmptySpot()
    {
        foreach (var spot in spots)
            if (spot.IsEmpty())
                return spot;
        // Null when no spot reports empty or when the array has no elements.
        return null;
    }

    #endregion
}
