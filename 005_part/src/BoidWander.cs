/*
 * Holds an influence value and plus/minus variance integers for x and y.
 */
using UnityEngine;

public class BoidWander : MonoBehaviour
{
    public float influence;

    public int PlusVariancex;
    public int MinusVariancex;
    public int PlusVariancey;
    public int MinusVariancey;
}
