using UnityEngine;
using System.Collections;

/// <summary>
/// Base class for interactable pickups. Handles pickup animation and interactions.
/// </summary>
public abstract class Pickup : Interactable
{
    [Header("Pickup Animation")]
    public float floatUpDistance = 0.5f; // How far the pickup floats up
    public float animationDuration = 0.25f;

    /// <summary>
    /// Guards Interact as well as the disabled collider, because OverlapCircle detection can still
    /// return this object within the same frame.
    /// </summary>
    private bool pickedUp; // Prevent multiple pickups

    /// <summary>
    /// Abstract method that should be implemented by derived pickups.
    /// Called when the pickup is collected.
    /// </summary>
    protected abstract void OnPickup();

    /// <summary>
    /// Triggered when the player interacts with the pickup.
    /// </summary>
    public override void Interact()
    {
        if (pickedUp) return; // Only allow pickup once

        pickedUp = true;
        // Runs before the animation, so derived effects apply at once, even though the object
        // survives until the animation ends.
        OnPickup();
        StartCoroutine(PickupAnimation());
    }

    /// <summary>
    /// Coroutine that animates the pickup floating up and shrinking before being destroyed.
    /// </summary>
    private IEnumerator PickupAnimation()
    {
        // Disable collider so player can't collect it again
        var col = GetComponent<Collider2D>();
        // Disabling the collider takes this object out of OverlapCircle results, so the player's
        // interaction target moves on.
        if (col) col.enabled = false;

        Vector3 startPos = transform.position;
        Vector3 endPos = startPos + Vector3.up * floatUpDistance;

        Vector3 startScale = transform.localScale;
        Vector3 endScale = Vector3.zero;

        float t = 0f;

        while (t < animationDuration)
        {
            t += Time.deltaTime;
            float p = t / animationDuration;

            transform.position = Vector3.Lerp(startPos, endPos, p);
            transform.localScale = Vector3.Lerp(startScale, endScale, p);

            yield return null;
        }

        // Also destroys the object when animationDuration is zero or less, with no frames of
        // animation.
        Destroy(gameObject); // Remove pickup from scene after animation
    }
}
