/*
 * Activates or deactivates every assigned quad together, skipping empty slots in the array.
 */
using UnityEngine;

public class MultiQuadToggle : MonoBehaviour
{
    public GameObject[] targetQuads;  // Assign via Inspector

    public void SetVisibility(bool isVisible)
    {
        foreach (GameObject quad in targetQuads)
        {
            if (quad != null)
                quad.SetActive(isVisible);
        }
    }
}
