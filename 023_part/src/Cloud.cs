/*
 * Exposes inspector-set fields for a cloud: a speed, an x threshold and sprites.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
    public float speed = 2f;
    public float destroyXPosition = -12f;
    public Sprite[] clouds;
}
