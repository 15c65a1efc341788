using UnityEngine;

/// <summary>
/// Handles player interaction with nearby interactable objects.
/// Detects objects within a radius, triggers enter/exit events, and allows interaction via key press.
/// </summary>
public class PlayerInteraction : MonoBehaviour
{
    [Header("Interaction")]
    public float interactRadius = 1.5f;       // Radius to detect interactable objects
    public LayerMask interactableLayer;       // Layer containing interactable objects
    public KeyCode interactKey = KeyCode.E;   // Key to trigger interaction

    /// <summary>
    /// Holds one object at a time; Interact is only ever sent to this cached object.
    /// </summary>
    private Interactable currentInteractable;  // Cached reference to nearest interactable

    /// <summary>
    /// Called every frame. Detects nearby interactables and checks for interaction key press.
    /// </summary>
    private void Update()
    {
        DetectInteractable();

        // Detection runs first so the key press acts on this frame's target, not last frame's.
        if (Input.GetKeyDown(interactKey) && currentInteractable != null)
        {
            currentInteractable.Interact(); // Interact with the nearest object
        }
    }

    /// <summary>
    /// Detects interactable objects within the interactRadius using OverlapCircle.
    /// Handles enter/exit range events for UI prompts and interaction.
    /// </summary>
    private void DetectInteractable()
    {
        // Use OverlapCircle with layer mask to find interactables
        Collider2D hit = Physics2D.OverlapCircle(transform.position, interactRadius, interactableLayer);

        // OverlapCircle returns only one collider, so with several in range the target can switch
        // between them. A hit without Interactable keeps the old target.
        if (hit != null)
        {
            Interactable interactable = hit.GetComponent<Interactable>();

            // Only update reference if it's a different interactable
            if (interactable != null && interactable != currentInteractable)
            {
                // Exit is always sent before Enter, so each object gets paired calls. A destroyed
                // target compares as null under Unity's equality, which skips this call.
                currentInteractable?.OnExitRange(); // Exit previous object if was in range
                currentInteractable = interactable;  // Cache the new interactable
                currentInteractable.OnEnterRange(); // Trigger "Interact" UI prompt
            }
        }
        else
        {
            // If no interactable found but previously had one, trigger exit
            if (currentInteractable != null)
            {
                currentInteractable.OnExitRange();
                currentInteractable = null;
            }
        }
    }

    /// <summary>
    /// Draws a yellow wire sphere in the Scene view to visualize interaction radius.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Uses this component's radius; Interactable.interactRadius on the target does not take
        // part in detection.
        Gizmos.DrawWireSphere(transform.position, interactRadius);
    }
}
