/*
 * Contract for dragged objects: a start call, position updates and an end call.
 */
using UnityEngine;

public interface IDraggable
{
    #region IDraggable API

    public void OnDragStart();

    public void OnDrag(Vector2 position);

    public void OnDragEnd();

    #endregion
}
