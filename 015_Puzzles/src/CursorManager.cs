/*
 * Exposes a static Instance and cursor-mode calls for the default, draggable, interactable,
 * dragging and release states.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public static CursorManager Instance;

    public void SetDefault() { }

    public void SetDraggable() { }

    public void SetInteractable() { }
    
    public void SetDragging() { }
    
    public void SetRelease() { }
}
