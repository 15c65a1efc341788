/*
 * Shows the assigned Canvas by activating its GameObject, and does nothing when none is assigned.
 */
using UnityEngine;

public class EnableCanvas : MonoBehaviour
{
    public Canvas targetCanvas;

    public void EnableTargetCanvas()
    {
        if (targetCanvas != null)
        {
            targetCanvas.gameObject.SetActive(true); // Enables the specific Canvas
        }
    }
}
