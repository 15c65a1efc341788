/*
 * Holds a player projectile's Rigidbody2D and speed as inspector data.
 */
using UnityEngine;

public class PlayerBullet : MonoBehaviour
{
    public Rigidbody2D rb;
    public float speed;

}
