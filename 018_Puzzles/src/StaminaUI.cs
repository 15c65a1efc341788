using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Updates the stamina bar UI smoothly based on the player's current stamina.
/// </summary>
public class StaminaUI : MonoBehaviour
{
    public PlayerMovement player;     // Reference to the player's movement script
    public Image staminaBar;          // UI Image representing stamina

    public float smoothSpeed = 5f;    // Speed at which the bar fills/drains visually

    /// <summary>
    /// Updates the fill amount of the stamina bar each frame.
    /// </summary>
    private void Update()
    {
        // Unity's null check also treats a destroyed player as null, which stops updates.
        if (player == null) return; // Safety check

        // Calculate target fill percentage (0 to 1)
        float target = player.CurrentStamina / player.maxStamina;

        // Smoothly interpolate towards target
        staminaBar.fillAmount = Mathf.Lerp(
            staminaBar.fillAmount,       // Current value
            target,                       // Target value
            Time.unscaledDeltaTime * smoothSpeed // Time-based smoothing
        );
    }
}
