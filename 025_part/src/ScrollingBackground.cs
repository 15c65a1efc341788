/*
 * References the player and a parallax speed factor (default 0.5).
 */
using UnityEngine;

public class ScrollingBackground : MonoBehaviour
{
    public Transform player;
    public float parallaxSpeed = 0.5f;
}
