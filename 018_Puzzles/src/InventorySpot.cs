using UnityEngine;

public class InventorySpot : MonoBehaviour
{
    /// <summary>
    /// Two item slots, but IsEmpty only checks currentDraggableItem, so a spot holding only
    /// currentItem still reads as empty.
    /// </summary>
    public InventoryItemDraggable currentItem;
    public ItemDraggable currentDraggableItem;

    public bool IsEmpty()
    {
        return currentDraggableItem == null;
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
