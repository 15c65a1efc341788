/*
 * Activates or deactivates every quad in the array together; each slot must be assigned.
 */
using UnityEngine;

public class QuadToggle : MonoBehaviour
{
    public GameObject[] quads;

    public void SetVisibility(bool show)
    {
        foreach (GameObject quad in quads)
        {
            quad.SetActive(show);
        }
    }
}
