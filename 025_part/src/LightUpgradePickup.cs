/*
 * On pickup, finds a PlayerLightAnimator in the scene and raises its light level. Nothing happens
 * if none is found.
 */
using UnityEngine;

public class LightUpgradePickup : Pickup
{
    protected override void OnPickup()
    {
        PlayerLightAnimator light =
            FindObjectOfType<PlayerLightAnimator>();

        if (light != null)
        {
            light.IncreaseLightLevel();
        }
    }
}
