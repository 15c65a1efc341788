/*
 * Inventory item draggable built on DraggableBase, so it needs a BoxCollider2D, and it overrides
 * all three drag hooks.
 */
using UnityEngine;

public class InventoryItemDraggable : DraggableBase
{
    // vars are referenced in inspector
    public override void OnDragStart()
    {
    }

    #region dragging logic

    public override void OnDrag(Vector2 position)
    {
    }

    #endregion

    public override void OnDragEnd()
    {

    }
}
