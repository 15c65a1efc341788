using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutine must be started through StartCoroutine; a stopped or disabled host halts the wait.
/// </summary>
public class CanvasActivator : MonoBehaviour
{
    public Canvas canvasToActivate; // Assign the new Canvas in the inspector

    // Coroutine to activate the Canvas after a delay
    IEnumerator ActivateCanvasAfterDelay(float delay)
    {
        // Delay counts scaled time, so a timeScale of zero keeps it waiting.
        yield return new WaitForSeconds(delay); // Wait for the specified delay

        if (canvasToActivate != null)
        {
            canvasToActivate.gameObject.SetActive(true); // Enable the Canvas
        }
        else
        {
            Debug.LogWarning("Canvas to activate is not assigned.");
        }
    }
}
