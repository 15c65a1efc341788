/*
 * Base draggable component that requires a BoxCollider2D and has overridable drag start, move and
 * end hooks.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class DraggableBase : MonoBehaviour, IDraggable
{

    public virtual void OnDragStart() { }

    public virtual void OnDrag(Vector2 position)
    {
    }

    public virtual void OnDragEnd()
    {

    }
}
