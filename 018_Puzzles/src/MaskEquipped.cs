/*
 * Stores the sprite of the worn mask. Equipping a mask also calls ResetHealth on the PlayerHealth
 * of the same object.
 */
using UnityEngine;

public class MaskEquipped : MonoBehaviour
{
    public Sprite currentMaskSprite;

    public void EquipMask(Sprite newMask)
    {
        currentMaskSprite = newMask;

        // reset vida
        GetComponent<PlayerHealth>().ResetHealth();
    }
}
