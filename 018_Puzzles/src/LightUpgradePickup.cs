using UnityEngine;

/// <summary>
/// Increases the player's light level when picked up.
/// </summary>
public class LightUpgradePickup : Pickup
{
    /// <summary>
    /// Only the first PlayerLightAnimator found is upgraded; if none exists the pickup is still
    /// consumed.
    /// </summary>
    protected override void OnPickup()
    {
        // Find the player's light animator
        var lightLevel = Object.FindObjectOfType<PlayerLightAnimator>();
        if (lightLevel != null)
        {
            // Increase light level by one
            lightLevel.IncreaseLightLevel();
        }
    }
}
