/*
 * Trigger pickup for the sprite-based mask system. When a Player-tagged collider with MaskEquipped
 * enters, it drops the current mask as a new object, equips this one and removes itself.
 */
using UnityEngine;

public class PickupMascara : MonoBehaviour
{
    public Sprite maskSprite;
    public GameObject dropPrefab; // prefab del drop

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        MaskEquipped player = other.GetComponent<MaskEquipped>();
        if (player == null) return;

        // DROP de la máscara anterior
        if (player.currentMaskSprite != null)
        {
            // The drop appears at this pickup's position, and only when a mask was already worn.
            GameObject drop = Instantiate(dropPrefab, transform.position, Quaternion.identity);
            drop.GetComponent<SpriteRenderer>().sprite = player.currentMaskSprite;
        }

        player.EquipMask(maskSprite);

        Destroy(gameObject);
    }
}
