/*
 * Swaps this object's mesh material on B or F, and spins its rigidbody about X on E or R.
 */
using UnityEngine;

public class Cylinder : MonoBehaviour
{
    /// <summary>
    /// Assigned in the Inspector and applied when B is pressed.
    /// </summary>
    public Material gelbMat;
    public Material dunkelrotMat;
    // Update is called once per frame
    void Update()
    {
        // Only the first matching key in this chain acts each frame.
        if (Input.GetKeyDown(KeyCode.B))
        {
            GetComponent<MeshRenderer>().material = gelbMat;
        }
        else if (Input.GetKeyDown(KeyCode.F))
        {
            GetComponent<MeshRenderer>().material = dunkelrotMat;
        }
        else if (Input.GetKeyDown(KeyCode.E))
        {
            GetComponent<Rigidbody>().AddTorque(5f, 0f, 0f);
        }
        else if (Input.GetKeyDown(KeyCode.R))
        {
            GetComponent<Rigidbody>().AddTorque(-5f, 0f, 0f);
        }
    }
}
