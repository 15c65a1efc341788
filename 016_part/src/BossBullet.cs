/*
 * Holds a boss projectile's Rigidbody2D and speed as inspector data.
 */
using UnityEngine;

public class BossBullet : MonoBehaviour
{
    public Rigidbody2D rb;
    public float speed;

    
}
