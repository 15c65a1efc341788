/*
 * Stores a mask sprite and a prefab reference, both set in the Inspector.
 */
using UnityEngine;

public class PickupMascara : MonoBehaviour
{
    public Sprite maskSprite;

    public GameObject dropPrefab;
}
