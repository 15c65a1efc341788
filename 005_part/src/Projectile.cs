/*
 * Stores a travel direction and a speed as public fields.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public Vector2 dir;
    public float speed;

}
