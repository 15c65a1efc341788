/*
 * Stores an array of 2D nodes and a current 2D target.
 */
using UnityEngine;

public class PropHover : MonoBehaviour
{
    public Vector2[] Nodes;
    public Vector2 target;
}
