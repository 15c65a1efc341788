/*
 * Holds a camera object and a horizontal parallax factor as inspector data.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
    public GameObject cam;
    public float parallaxEffectX;
}
