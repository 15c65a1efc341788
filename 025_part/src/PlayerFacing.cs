/*
 * Holds a reference to a SpriteRenderer for the player.
 */
using UnityEngine;

public class PlayerFacing : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
}
