/*
 * Singleton that swaps the system cursor among five textures, all sharing one hotspot.
 * InputManager calls the setters as hover, press, drag and release change, and the cursor is reset
 * to the default one on Awake.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CursorManager : MonoBehaviour
{
    public static CursorManager Instance;
    
    [SerializeField]
    private Vector2 hotspot = Vector2.zero;

    [SerializeField]
    Texture2D defaultCursor;
    
    [SerializeField]
    private Texture2D draggableCursor;
    
    [SerializeField]
    private Texture2D interactableCursor;
    
    [SerializeField]
    private Texture2D draggingCursor;
    
    [SerializeField]
    private Texture2D releaseCursor;

    private void Awake()
    {
        // Set with no duplicate check, so the last instance to wake is the one other scripts
        // reach.
        Instance = this;
        SetDefault();
    }

    public void SetDefault()
    {
        Cursor.SetCursor(defaultCursor, hotspot, CursorMode.Auto);
    }
    
    public void SetDraggable()
    {
        Cursor.SetCursor(draggableCursor, hotspot, CursorMode.Auto);
    }

    public void SetInteractable()
    {
        Cursor.SetCursor(interactableCursor, hotspot, CursorMode.Auto);
    }
    
    public void SetDragging()
    {
        Cursor.SetCursor(draggingCursor, hotspot, CursorMode.Auto);
    }
    
    
    public void SetRelease()
    {
        Cursor.SetCursor(releaseCursor, hotspot, CursorMode.Auto);
    }
}
