using UnityEngine;

/// <summary>
/// Creates a simple parallax scrolling effect for a background layer.
/// The background moves horizontally in relation to the player's position.
/// </summary>
public class ScrollingBackground : MonoBehaviour
{
    [Header("Movement")]
    public float parallaxSpeed = 0.5f; // How much the background moves relative to the player

    // Reference to the player's transform
    public Transform player;

    /// <summary>
    /// Taken from world-space bounds at Start, so any later scale change makes the wrap distance
    /// out of date.
    /// </summary>
    private float spriteWidth;               // Width of the background sprite
    private Vector3 startPosition;           // Initial position of the background

    private void Start()
    {
        // Store initial position of the background
        startPosition = transform.position;

        // Automatically calculate sprite width
        spriteWidth = GetComponent<SpriteRenderer>().bounds.size.x;
    }

    private void LateUpdate()
    {
        if (!player) return;

        // --- Parallax effect ---
        float diff = player.position.x * parallaxSpeed;
        // The offset is absolute, not incremental, so the layer position depends only on the
        // player's current x and never drifts.
        transform.position = new Vector3(startPosition.x + diff, startPosition.y, startPosition.z);

        // --- Loop background when player passes its width ---
        if (player.position.x - transform.position.x >= spriteWidth)
        {
            // Jumps two widths ahead, which suits a pair of identical tiles placed side by side.
            // It only wraps forward, never back when the player moves left.
            startPosition.x += spriteWidth * 2f;
        }
    }
}
