/*
 * A Pickup that logs its integer value when the pickup finishes.
 */
using UnityEngine;

public class CollectiblePickup : Pickup
{
    public int value;

    protected override void OnPickup()
    {
        Debug.Log("Picked up collectible: " + value);
    }
}
