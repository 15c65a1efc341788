/*
 * Each frame converts the mouse position to world space, sets the cursor by what lies under it,
 * and routes left-button input. On a press, a draggable under the pointer becomes the current drag
 * target, which gets OnDrag while the button is held and OnDragEnd on release. With no draggable
 * hit, the interactable with the highest priority is triggered instead. currentDraggable is the
 * only state kept between frames, and it also acts as the dragging flag that freezes hover cursor
 * changes.
 */
using System.Linq;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    private IDraggable currentDraggable;
    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void Update()
    {
        // Assigning to a Vector2 drops the z that ScreenToWorldPoint returns.
        Vector2 mousePos = mainCamera.ScreenToWorldPoint(Input.mousePosition);

        HandleHover(mousePos);
        
        // Press and hold are handled as exclusive branches, so a frame with a press never
        // also sends OnDrag; release is checked separately.
        if (Input.GetMouseButtonDown(0))
        {
            HandleMouseDown(mousePos);
        }
        else if (Input.GetMouseButton(0) && currentDraggable != null)
        {
            currentDraggable.OnDrag(mousePos);
        }
        // Checked apart from the press branch, so a press and a release in the same frame still
        // end the drag that HandleMouseDown just started.
        if (Input.GetMouseButtonUp(0) && currentDraggable != null)
        {
            currentDraggable.OnDragEnd();
            currentDraggable = null;
            CursorManager.Instance.SetRelease();
        }
    }
    
    
    void HandleHover(Vector2 mousePosition)
    {
        if (currentDraggable != null) return; // Don't change cursor while dragging
        
        // A zero-direction ray acts as a point query and returns every collider overlapping the
        // mouse position.
        RaycastHit2D[] hits = Physics2D.RaycastAll(mousePosition, Vector2.zero);
        
        if (hits.Length == 0)
        {
            CursorManager.Instance.SetDefault();
            return;
        }

        // Any draggable under the pointer shows the draggable cursor, whatever the priorities of
        // the interactables there.
        foreach (var hit in hits)
        {
            if (hit.collider.GetComponent<IDraggable>() != null)
            {
                CursorManager.Instance.SetDraggable();
                return;
            }
        }
        
        var interactable = GetHighestPriorityInteractable(hits);
        if (interactable != null)
        {
            CursorManager.Instance.SetInteractable();
            return;
        }

        CursorManager.Instance.SetDefault();
    }


    void HandleMouseDown(Vector2 mousePosition)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(mousePosition, Vector2.zero);
            
        if(hits.Length == 0)
            return;
        
        // The first draggable in hit order is taken; draggables are not ranked.
        foreach (var hit in hits)
        {
            var draggable = hit.collider.GetComponent<IDraggable>();
            if (draggable != null)
            {
                currentDraggable = draggable;
                draggable.OnDragStart();
                CursorManager.Instance.SetDragging();
                return;
            }
        }
        
        var interactable = GetHighestPriorityInteractable(hits);
        Debug.Log($"HITS {string.Join(", ", hits.Select(h => h.collider.name))}");
        if (interactable != null)
        {
            interactable.Interact();
        }
    }
    
    IInteractable GetHighestPriorityInteractable(RaycastHit2D[] hits)
    {
        // Example: hits on interactables with priorities 0 and -99 pick the 0 one; equal
        // priorities keep hit order, since OrderByDescending is stable.
        return hits
            .Select(h => h.collider.GetComponent<IInteractable>())
            .Where(i => i != null)
            .OrderByDescending(i => i.Priority)
            .FirstOrDefault();
    }
}
