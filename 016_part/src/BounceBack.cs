/*
 * Stores a single force value set in the inspector, with no logic.
 */
using UnityEngine;

public class BounceBack : MonoBehaviour
{
    public float force;
}
