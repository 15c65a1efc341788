/*
 * Holds influence, range, cooldown and a projectile object set in the Inspector.
 */
using UnityEngine;

public class Heckler : MonoBehaviour
{
    public float influence;
    public float range;

    public float coolDown;
    public GameObject proj;
}
