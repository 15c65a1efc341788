using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Updates the player's health bar UI in a smooth manner.
/// Uses event subscription to avoid frequent Find lookups.
/// </summary>
public class HealthUI : MonoBehaviour
{
    public Image healthBar;

    [Header("Smooth Settings")]
    public float smoothSpeed = 5f;

    /// <summary>
    /// Starts full, so the bar stays at its current fill until the first health event arrives.
    /// </summary>
    private float targetFill = 1f;

    // Subscribe to health events when enabled
    private void OnEnable()
    {
        PlayerHealth.OnHealthChanged += OnHealthChanged;
    }

    // Clean up subscription when disabled
    private void OnDisable()
    {
        PlayerHealth.OnHealthChanged -= OnHealthChanged;
    }

    /// <summary>
    /// Smoothly interpolates the health bar fill amount toward the target.
    /// </summary>
    private void Update()
    {
        // Lerp by a per-frame fraction approaches the target exponentially and keeps moving while
        // paused; at 60 fps with speed 5 each frame closes about 8% of the gap.
        healthBar.fillAmount = Mathf.Lerp(
            healthBar.fillAmount,
            targetFill,
            Time.unscaledDeltaTime * smoothSpeed // unscaled for UI responsiveness
        );
    }

    /// <summary>
    /// Called whenever the player's health changes.
    /// </summary>
    /// <param name="current">Current health points</param>
    /// <param name="max">Maximum health points</param>
    private void OnHealthChanged(int current, int max)
    {
        // Cast before dividing so 3/4 gives 0.75, not integer 0. A max of zero yields NaN or
        // infinity.
        targetFill = (float)current / max;
    }
}
