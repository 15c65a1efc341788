using UnityEngine;

/// <summary>
/// Represents a collectible item that can be picked up by the player.
/// Inherits from Pickup and displays the stored value when picked up.
/// </summary>
public class CollectiblePickup : Pickup
{
    /// <summary>
    /// Runs before the pickup animation starts, while the object is still in the scene. Nothing
    /// here reads this value except the log line below.
    /// </summary>
    public int value = 1; // Numerical value of the collectible

    /// <summary>
    /// Executed when the player picks up this collectible.
    /// Logs the value of the pickup to the console.
    /// </summary>
    protected override void OnPickup()
    {
        Debug.Log($"Collected item worth {value}");
    }
}
