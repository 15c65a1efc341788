/*
 * Default IDraggable that follows the pointer while dragged; subclasses override the three
 * callbacks to add snapping or group behavior.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class DraggableBase : MonoBehaviour, IDraggable
{
    public virtual void OnDragStart()
    {
        Debug.Log("OnDragStart");
    }

    public virtual void OnDrag(Vector2 position)
    {
        transform.position = position;
    }

    public virtual void OnDragEnd()
    {
        Debug.Log("OnDragEnd");
    }
}
