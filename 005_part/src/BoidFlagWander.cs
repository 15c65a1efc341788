/*
 * Holds an influence value, a flag object and plus/minus variance integers.
 */
using UnityEngine;

public class BoidFlagWander : MonoBehaviour
{
    public float influence;
    public GameObject flag;

    public int PlusVariance;
    public int MinusVariance;
}
