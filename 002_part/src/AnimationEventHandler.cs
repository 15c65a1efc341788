using UnityEngine;

/// <summary>
/// Method is meant as an Animation Event target, so its name must match the event's function name
/// in the clip.
/// </summary>
public class AnimationEventHandler : MonoBehaviour
{
    public Canvas canvasToActivate; // Reference to the Canvas that you want to activate

    // This method will be called by the Animation Event
    public void ActivateCanvas()
    {
        // A null canvas makes the event do nothing instead of throwing.
        if (canvasToActivate != null)
        {
            canvasToActivate.gameObject.SetActive(true); // Enable the canvas
        }
    }
}
