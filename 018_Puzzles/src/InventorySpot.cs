using UnityEngine;

public class InventorySpot : MonoBehaviour
{
    /// <summary>
    /// Two item slots; IsEmpty checks both, so a spot holding either one reads as occupied.
    /// </summary>
    public InventoryItemDraggable currentItem;
    public ItemDraggable currentDraggableItem;

    public bool IsEmpty()
    {
        return currentItem == null && currentDraggableItem == null;
    }

    public void AssignItem(InventoryItemDraggable item)
    {
        currentItem = item;
    }
    
    public void AssignItem(ItemDraggable item)
    {
        currentDraggableItem = item;
    }
    
    /// <summary>
    /// Clears both kinds of occupant.
    /// </summary>
    public void Clear()
    {
        currentItem = null;
        currentDraggableItem = null;
    }
}
