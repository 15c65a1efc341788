/*
 * Holds a target, thrust, direction and maximum distance as inspector data.
 */
using UnityEngine;

public class MiniBubble : MonoBehaviour
{
    public GameObject target;
    public float thrust;
    public Vector2 dir;
   
    public float maxDist;
}
