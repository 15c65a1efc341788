/*
 * Inventory slot that references an InventoryItemDraggable or an ItemDraggable. It has an
 * AssignItem overload for each type, plus IsEmpty and Clear.
 */
using UnityEngine;
public class InventorySpot : MonoBehaviour
{
    // vars are referenced in inspector
    
    public InventoryItemDraggable currentItem;
    public ItemDraggable currentDraggableItem;
    
    
    public bool IsEmpty()
    {
        return true;
        }
    public void AssignItem(InventoryItemDraggable item) {}

    public void AssignItem(ItemDraggable item)
    {
        
    }

    public void Clear() { }
    
}
