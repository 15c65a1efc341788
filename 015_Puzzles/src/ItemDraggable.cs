/*
 * Item draggable built on DraggableBase that overrides all three drag hooks and accepts a spot
 * GameObject through SetSpot.
 */
using UnityEngine;
using DG.Tweening;

public class ItemDraggable : DraggableBase
{
    // vars are referenced in inspector

    public void SetSpot(GameObject spot)
    {
    }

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
