/*
 * Sets the damage dealt on touch (default 1) and a cooldown in seconds (default one).
 */
using UnityEngine;

public class DamageOnTouch : MonoBehaviour
{
    public int damage = 1;

    [Header("Cooldown")]
    public float damageCooldown = 1.0f;
}
