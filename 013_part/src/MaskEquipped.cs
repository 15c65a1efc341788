using UnityEngine;

public class MaskEquipped : MonoBehaviour
{
    // The sprite of the equipped mask
    public Sprite currentMaskSprite;

    // Method to change the mask based on the collision
    public void EquipMask(Sprite newMask)
    {
    }
}
