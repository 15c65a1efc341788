using UnityEngine;

/// <summary>
/// Flips the player sprite horizontally based on movement input.
/// Ensures the player always faces the direction of movement.
/// </summary>
public class PlayerFacing : MonoBehaviour
{
    public SpriteRenderer spriteRenderer; // Reference to the player's sprite renderer

    // Update is called once per frame
    void Update()
    {
        // Get horizontal input (-1 = left, 1 = right, 0 = no input)
        float x = Input.GetAxisRaw("Horizontal");

        // Flip sprite based on movement direction
        if (x > 0.01f)
        {
            // The dead zone of 0.01 leaves the facing unchanged at zero input, so the sprite keeps
            // its last direction.
            spriteRenderer.flipX = false; // Face right
        }
        else if (x < -0.01f)
        {
            spriteRenderer.flipX = true;  // Face left
        }

        // If no horizontal input, retain current orientation
    }
}
